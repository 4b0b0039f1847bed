/*
 * Builds one SQL select statement from parts collected through the Add methods: columns and raw
 * expressions grouped by table, left-join conditions per joined table, and where and order terms.
 * GetSql assembles the clauses in a fixed order and then clears every collection, so an instance
 * can be reused for the next query. GetSelect must run before GetFrom, because it records which
 * tables the from clause needs. GetSql relies on C# evaluating its format arguments left to right.
 */
using System;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Collections;
using System.Collections.Generic;
using log4net;
using System.Reflection;

namespace WelviTix
{
	public class Sql
	{
		/// <summary>
		/// Aliases are cut to this length, so a combined alias of 140 characters keeps only its
		/// first 128.
		/// </summary>
		public const int cintMaxAliasLaenge = 128;
		/// <summary>
		/// Table name to column names; SortedList orders tables by name, so the select list groups
		/// columns table by table in that order.
		/// </summary>
		private SortedList arrSelect;
		/// <summary>
		/// Table name to expressions that are placed in the select list as given.
		/// </summary>
		private SortedList arrFunktion;
		/// <summary>
		/// Filled by GetSelect from the tables of columns and expressions, not by any Add method.
		/// </summary>
		private ArrayList arrFrom;
		/// <summary>
		/// Joined table name to its conditions, which are combined with and in the on clause.
		/// </summary>
		private Dictionary<string, ArrayList> arrJoin;
		private ArrayList arrWhere;
		private ArrayList arrOrder;
		static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public Sql() 
		{
			arrSelect = new SortedList();
			arrFunktion = new SortedList();
			arrFrom = new ArrayList();
			arrJoin = new Dictionary<string, ArrayList>();
			arrWhere = new ArrayList();
			arrOrder = new ArrayList();
		}

		private void Initialisiere()
		{
			arrSelect.Clear();
			arrFunktion.Clear();
			arrFrom.Clear();
			arrJoin.Clear();
			arrWhere.Clear();
			arrOrder.Clear();
		}

		public void AddSelect(string strTabelle, string[] arrFelder)
		{
			foreach (string strFeld in arrFelder)
			{
				AddSelect(strTabelle, strFeld);
			}
		}

		public void AddSelect(string strTabelle, IList<string> arrFelder)
		{
			foreach (string strFeld in arrFelder)
			{
				AddSelect(strTabelle, strFeld);
			}
		}

		/// <summary>
		/// Empty field names are ignored, as in every Add method.
		/// </summary>
		public void AddSelect(string strTabelle, string strFeld)
		{
			if(strFeld == "") return;
			if(!arrSelect.ContainsKey(strTabelle))
				arrSelect.Add(strTabelle, new ArrayList());
			ArrayList arr = (ArrayList)arrSelect[strTabelle];
			arr.Add(strFeld);
		}

		/// <summary>
		/// Each part from Funktionen.Explode is wrapped in isnull(...,'') so one null does not
		/// blank the whole value. The parts are joined with + ',' + and given the alias, e.g. parts
		/// a and b become (isnull(a,'')+ ',' +isnull(b,'')) as strFeldname.
		/// </summary>
		public void AddSelectMulti(string strTabelle, string strFeld, string strFeldname)
		{
			if(strFeld == "") return;
			ArrayList arrF = Funktionen.Explode(@",; ", strFeld);
			for(int i=0; i<arrF.Count; i++) {
				arrF[i] = string.Format("isnull({0},'')", arrF[i]);
			}
			AddFunktion(strTabelle, string.Format("({0}) as {1}", Funktionen.Implode("+ ',' +", arrF), strFeldname));
		}

		public void AddFunktion(string strTabelle, string strFeld)
		{
			if(strFeld == "") return;
			if(!arrFunktion.ContainsKey(strTabelle))
				arrFunktion.Add(strTabelle, new ArrayList());
			ArrayList arr = (ArrayList)arrFunktion[strTabelle];
			arr.Add(strFeld);
		}

		public void AddJoin(string strTabelle, string[] arrFelder)
		{
			foreach (string strFeld in arrFelder)
			{
				AddJoin(strTabelle, strFeld);
			}
		}

		public void AddJoin(string strTabelle, string strFeld)
		{
			if(strFeld == "") return;
			if(!arrJoin.ContainsKey(strTabelle))
				arrJoin.Add(strTabelle, new ArrayList());
			ArrayList arr = arrJoin[strTabelle];
			arr.Add(strFeld);
		}

		public void AddWhere(string[] arrFelder)
		{
			foreach (string strFeld in arrFelder)
			{
				AddWhere(strFeld);
			}
		}

		public void AddWhere(string strFeld)
		{
			if(strFeld == "") return;
			arrWhere.Add(strFeld);
		}

		public void AddOrder(string[] arrFelder)
		{
			foreach (string strFeld in arrFelder)
			{
				AddOrder(strFeld);
			}
		}

		public void AddOrder(string strFeld)
		{
			if(strFeld == "") return;
			arrOrder.Add(strFeld);
		}

		public string GetSql()
		{
			return GetSql("");
		}

		/// <summary>
		/// strDistinct, such as distinct, goes straight after select; the default empty string adds
		/// nothing.
		/// </summary>
		public string GetSql(string strDistinct)
		{
			string strSql = "";
			strSql = string.Format("{0} {1} {2} {3} {4}"
				, GetSelect(strDistinct)
				, GetFrom()
				, GetJoin()
				, GetWhere()
				, GetOrder()
				);

			log.DebugFormat("SQL: {0}", strSql);
			// Clears all collected parts, so the next query starts empty.
			Initialisiere();
			return strSql;
		}

		public string GetSelect(string strDistinct)
		{
			string strSql = "";
			string aliasname = "";
			ArrayList arr = new ArrayList();
			for (int i = 0; i < arrSelect.Count; i++)
			{
				string key = Convert.ToString(arrSelect.GetKey(i));
				ArrayList arrF = (ArrayList)arrSelect[key];
				foreach (string strFeld in arrF)
				{
					aliasname = key + "_" + strFeld;
					// Table art and field Nr give art."Nr" as art_Nr; only the field name is
					// quoted.
					arr.Add(string.Format("{0}.\"{1}\" as {2}", key, strFeld, aliasname.Substring(0, Math.Min(aliasname.Length, cintMaxAliasLaenge))));
				}
				if (!arrFrom.Contains(key))
					arrFrom.Add(key);
			}

			for (int i = 0; i < arrFunktion.Count; i++)
			{
				string key = Convert.ToString(arrFunktion.GetKey(i));
				ArrayList arrF = (ArrayList)arrFunktion[key];
				foreach (string strFeld in arrF)
				{
					arr.Add(strFeld);
				}
				if (!arrFrom.Contains(key))
					arrFrom.Add(key);
			}

			if (arr.Count > 0)
				strSql = "select " + strDistinct + " " + Funktionen.Implode(",", arr);
			return strSql;
		}

		public string GetFrom()
		{
			string strSql = "";
			string key;
			// Tables with join conditions are dropped from the from list, because GetJoin adds
			// them as left joins. Selecting from art and adr with a join on adr gives from art
			// left join adr on (...).
			IEnumerator enumerator = arrJoin.GetEnumerator();
			while (enumerator.MoveNext())
			{
				KeyValuePair<string, ArrayList> pair = (KeyValuePair<string, ArrayList>) enumerator.Current;
				key = pair.Key;
				if (arrFrom.Contains(key))
					arrFrom.Remove(key);
			}
			if (arrFrom.Count > 0)
				strSql = "from " + Funktionen.Implode(",", arrFrom);
			return strSql;
		}

		public string GetJoin()
		{
			string strSql = "";
			ArrayList arr = new ArrayList();
			string key;
			IEnumerator enumerator = arrJoin.GetEnumerator();
			while (enumerator.MoveNext())
			{
				KeyValuePair<string, ArrayList> pair = (KeyValuePair<string, ArrayList>) enumerator.Current;
				key = pair.Key;
				// Each joined table gets its own left join with its conditions in the order they
				// were added.
				arr.Add(string.Format("left join {0} on ({1})", key, Funktionen.Implode(" and ", arrJoin[key])));
			}
			if (arr.Count > 0)
				strSql = Funktionen.Implode(" ", arr);
			return strSql;
		}

		public string GetWhere()
		{
			string strSql = "";
			// All where terms must hold together, since they are joined with and.
			if (arrWhere.Count > 0)
				strSql = "where " + Funktionen.Implode(" and ", arrWhere);
			return strSql;
		}

		public string GetOrder()
		{
			string strSql = "";
			if (arrOrder.Count > 0)
				strSql = "order by " + Funktionen.Implode(",", arrOrder);
			return strSql;
		}
	}
}
