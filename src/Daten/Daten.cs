using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace WelviTix.Daten
{
    /// <summary>
    /// One node of exported or imported data: a name, a value or child nodes, attributes and
    /// the flat content (Inhalt) that an imported block brings.
    /// </summary>
    public class Daten
    {
        private SortedList arrInhalt = new SortedList();
        private Dictionary<string, string> arrAttribute = new Dictionary<string, string>();
        private List<Daten> arrElemente = new List<Daten>();

        public Daten()
        {
        }

        public Daten(string strName)
        {
            this.Name = strName;
        }

        public Daten(string strName, object varWert)
        {
            this.Name = strName;
            this.Wert = varWert;
        }

        #region Eigenschaften
        public string Name { get; set; }

        /// <summary> A value makes the node a leaf. </summary>
        public object Wert { get; set; }

        public string Typ { get; set; }

        public string Nummer { get; set; }

        public SortedList Inhalt
        {
            set { this.arrInhalt = value ?? new SortedList(); }
            get { return this.arrInhalt; }
        }

        public Dictionary<string, string> Attribute
        {
            get { return this.arrAttribute; }
        }

        /// <summary> Child nodes; a name may stand more than once. </summary>
        public List<Daten> Elemente
        {
            get { return this.arrElemente; }
        }
        #endregion

        #region Methoden
        public void AddAttribut(string strName, object varWert)
        {
            this.arrAttribute[strName] = Convert.ToString(varWert, CultureInfo.InvariantCulture);
        }

        public string GetAttribut(string strName)
        {
            string strWert;
            return this.arrAttribute.TryGetValue(strName, out strWert) ? strWert : "";
        }

        public Daten AddDaten(Daten varDaten)
        {
            this.arrElemente.Add(varDaten);
            return varDaten;
        }

        public Daten AddDaten(string strName)
        {
            return AddDaten(new Daten(strName));
        }

        /// <summary> The first child of that name, or null. </summary>
        public Daten GetDaten(string strName)
        {
            return this.arrElemente.Find(d => d.Name == strName);
        }

        /// <summary> The first child of that name whose attribute has that value, or null. </summary>
        public Daten GetDaten(string strName, string strAttribut, string strWert)
        {
            return this.arrElemente.Find(d => d.Name == strName && d.GetAttribut(strAttribut) == strWert);
        }

        /// <summary>
        /// The value of the first child of that name in the current culture, as its callers
        /// convert it back, "" when there is none.
        /// </summary>
        public string GetWert(string strName)
        {
            Daten varDaten = GetDaten(strName);
            return varDaten == null ? "" : Convert.ToString(varDaten.Wert);
        }
        #endregion
    }
}
