// Stand-in for the Selectline COM server XFakt: access to the client's SQLite database.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace XFakt
{
    /// <summary> Spalten einer Tabelle mit ihren deklarierten T-SQL-Typen </summary>
    internal sealed class TabellenInfo
    {
        internal string Name;
        internal string Schluessel;
        internal readonly Dictionary<string, string> Typen = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, string> Namen = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary> Spaltenname in der Schreibweise der Tabelle oder null </summary>
        internal string Spalte(string name)
        {
            string spalte;
            return name != null && Namen.TryGetValue(name.Trim(), out spalte) ? spalte : null;
        }

        /// <summary> Typ ohne Länge, klein. Beispiel: "varchar(20)" gibt "varchar". </summary>
        internal string Basistyp(string spalte)
        {
            return Regex.Match(Typen[spalte], @"^\s*(\w*)").Groups[1].Value.ToLowerInvariant();
        }
    }

    /// <summary>
    /// Verbindung zur SQLite-Datei aus XFAKT_DATENBANK; fehlt die Datei, wird sie aus schema.sql
    /// angelegt. sys.columns und sys.types liegen in der angehängten In-Memory-Datenbank "sys".
    /// </summary>
    internal sealed class Datenbank
    {
        internal const string Umgebungsvariable = "XFAKT_DATENBANK";
        internal const string DatumFormat = "yyyy-MM-ddTHH:mm:ss";

        /// <summary> Datenbank, deren Befehl gerade läuft (für SL_fnKalkpreis) </summary>
        [ThreadStatic]
        internal static Datenbank Aktiv;

        private static readonly object sperre = new object();
        private static bool funktionenRegistriert;

        private readonly SqliteConnection verbindung;
        private readonly Dictionary<string, TabellenInfo> tabellen = new Dictionary<string, TabellenInfo>(StringComparer.OrdinalIgnoreCase);
        private List<string> tabellenNamen;

        internal string LetzteMeldung = "";

        internal Datenbank()
        {
            string pfad = Environment.GetEnvironmentVariable(Umgebungsvariable);
            if (string.IsNullOrEmpty(pfad)) throw Fehler("Umgebungsvariable {0} ist nicht gesetzt", Umgebungsvariable);
            lock (sperre)
            {
                if (!funktionenRegistriert)
                {
                    // Mono.Data.Sqlite bindet registrierte Funktionen an jede danach geöffnete Verbindung
                    SqliteFunction.RegisterFunction(typeof(KalkpreisFunktion));
                    SqliteFunction.RegisterFunction(typeof(ObjectIdFunktion));
                    SqliteFunction.RegisterFunction(typeof(SchemaNameFunktion));
                    funktionenRegistriert = true;
                }
            }

            bool neu = !File.Exists(pfad);
            SqliteConnectionStringBuilder csb = new SqliteConnectionStringBuilder();
            csb.DataSource = pfad;
            verbindung = new SqliteConnection(csb.ToString());
            verbindung.Open();
            if (neu)
            {
                try
                {
                    using (Stream s = typeof(Datenbank).Assembly.GetManifestResourceStream("XFakt.schema.sql"))
                    using (StreamReader r = new StreamReader(s, System.Text.Encoding.UTF8))
                        Ausfuehren("begin;\n" + r.ReadToEnd() + "\ncommit;");
                }
                catch
                {
                    verbindung.Dispose();
                    File.Delete(pfad);
                    throw;
                }
            }
            // The attached sys tables have only a few of the columns that SQL Server's sys.types
            // and sys.columns carry, so a query naming another column, such as system_type_id or
            // collation_name, fails here instead of reading it.
            Ausfuehren("attach database ':memory:' as sys; " +
                "create table sys.types (user_type_id int, name varchar(128), schema_id int, is_user_defined bit, is_assembly_type bit, max_length smallint, precision smallint, scale smallint); " +
                "create table sys.columns (object_id int, name varchar(128), column_id int, user_type_id int, max_length smallint, precision smallint, scale smallint, is_nullable bit)");
        }

        /// <summary> Merkt die Meldung für LetzterFehler und liefert die Ausnahme zum Werfen </summary>
        internal COMException Fehler(string meldung, params object[] args)
        {
            LetzteMeldung = string.Format(meldung, args);
            return new COMException(LetzteMeldung);
        }

        #region Befehle
        private T Befehl<T>(string sql, object[] werte, Func<SqliteCommand, T> ausfuehren)
        {
            Datenbank vorher = Aktiv;
            Aktiv = this;
            try
            {
                using (SqliteCommand cmd = verbindung.CreateCommand())
                {
                    cmd.CommandText = sql;
                    for (int i = 0; i < werte.Length; i++)
                    {
                        object w = werte[i] ?? DBNull.Value;
                        if (w is DateTime) w = ((DateTime)w).ToString(DatumFormat, CultureInfo.InvariantCulture);
                        if (w is bool) w = (bool)w ? 1 : 0;
                        cmd.Parameters.Add(new SqliteParameter("@p" + i, w));
                    }
                    return ausfuehren(cmd);
                }
            }
            catch (Exception ex) when (!(ex is COMException))
            {
                throw Fehler("{0} [{1}]", ex.Message, sql);
            }
            finally
            {
                Aktiv = vorher;
            }
        }

        /// <summary> Alle Zeilen einer Abfrage, die Spaltennamen in namen </summary>
        internal List<object[]> Abfrage(string sql, out string[] namen, params object[] werte)
        {
            string[] spalten = null;
            List<object[]> zeilen = Befehl(sql, werte, cmd =>
            {
                List<object[]> liste = new List<object[]>();
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    spalten = new string[r.FieldCount];
                    for (int i = 0; i < spalten.Length; i++) spalten[i] = r.GetName(i);
                    while (r.Read())
                    {
                        object[] zeile = new object[spalten.Length];
                        for (int i = 0; i < zeile.Length; i++) zeile[i] = r.GetValue(i);
                        liste.Add(zeile);
                    }
                }
                return liste;
            });
            namen = spalten;
            return zeilen;
        }

        internal int Ausfuehren(string sql, params object[] werte)
        {
            return Befehl(sql, werte, cmd => cmd.ExecuteNonQuery());
        }

        /// <summary> Erste Zeile als Feld-Wert-Liste oder null </summary>
        internal Dictionary<string, object> Zeile(string sql, params object[] werte)
        {
            string[] namen;
            List<object[]> zeilen = Abfrage(sql, out namen, werte);
            if (zeilen.Count == 0) return null;
            Dictionary<string, object> zeile = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = namen.Length - 1; i >= 0; i--) zeile[namen[i]] = zeilen[0][i];
            return zeile;
        }

        /// <summary> Erster Wert der ersten Zeile oder null </summary>
        internal object Wert(string sql, params object[] werte)
        {
            string[] namen;
            List<object[]> zeilen = Abfrage(sql, out namen, werte);
            return zeilen.Count == 0 || zeilen[0][0] is DBNull ? null : zeilen[0][0];
        }

        /// <summary> T-SQL des Aufrufers nach SQLite übersetzen </summary>
        internal string Uebersetze(string sql)
        {
            if (Regex.IsMatch(sql, @"\bsys\s*\.", RegexOptions.IgnoreCase)) SysTabellenAuffrischen();
            return SqlUebersetzer.Uebersetze(sql, IstTextSpalte);
        }

        /// <summary> Zwischengespeicherte Tabelleninfos verwerfen (nach DDL) </summary>
        internal void SchemaVergessen()
        {
            tabellen.Clear();
            tabellenNamen = null;
        }
        #endregion

        #region Tabellen
        internal List<string> TabellenNamen()
        {
            if (tabellenNamen != null) return tabellenNamen;
            string[] namen;
            tabellenNamen = Abfrage("select name from main.sqlite_master where type = 'table' and name not like 'sqlite%' order by name", out namen)
                .ConvertAll(z => (string)z[0]);
            return tabellenNamen;
        }

        /// <summary> Tabelleninfo oder null; "dbo." und [ ] werden ignoriert </summary>
        internal TabellenInfo Tabelle(string name)
        {
            name = Regex.Replace(name ?? "", @"^\s*(dbo\.)?\[?|\]?\s*$", "", RegexOptions.IgnoreCase);
            TabellenInfo info;
            if (tabellen.TryGetValue(name, out info)) return info;
            string echt = TabellenNamen().Find(t => string.Equals(t, name, StringComparison.OrdinalIgnoreCase));
            if (echt == null) return null;

            info = new TabellenInfo { Name = echt };
            string[] namen;
            foreach (object[] z in Abfrage("pragma main.table_info(\"" + echt + "\")", out namen))
            {
                string spalte = Convert.ToString(z[1]);
                info.Namen[spalte] = spalte;
                info.Typen[spalte] = Convert.ToString(z[2]);
                if (Convert.ToInt32(z[5]) == 1) info.Schluessel = spalte;
            }
            return tabellen[name] = info;
        }

        internal TabellenInfo TabellePruefen(string name)
        {
            TabellenInfo info = Tabelle(name);
            if (info == null) throw Fehler("Tabelle '{0}' ist nicht vorhanden", name);
            return info;
        }

        internal string SpaltePruefen(TabellenInfo t, string feld)
        {
            string spalte = t.Spalte(feld);
            if (spalte == null) throw Fehler("Feld '{0}' ist in Tabelle {1} nicht vorhanden", feld, t.Name);
            return spalte;
        }

        /// <summary> Textspalte? Ohne Tabelle (oder bei Alias) zählen die im SQL genannten Tabellen, sonst alle. </summary>
        private bool IstTextSpalte(string tabelle, string spalte, ICollection<string> namenImSql)
        {
            TabellenInfo t = tabelle == null ? null : Tabelle(tabelle);
            List<string> liste = t != null ? new List<string> { t.Name } : TabellenNamen().FindAll(namenImSql.Contains);
            if (liste.Count == 0) liste = TabellenNamen();
            foreach (string name in liste)
            {
                TabellenInfo info = Tabelle(name);
                string s = info.Spalte(spalte);
                if (s != null && Regex.IsMatch(info.Basistyp(s), "^n?(var)?char$|^n?text$")) return true;
            }
            return false;
        }

        /// <summary> Füllt sys.types und sys.columns aus den deklarierten Spaltentypen </summary>
        private void SysTabellenAuffrischen()
        {
            SchemaVergessen();
            Ausfuehren("delete from sys.columns; delete from sys.types");
            Dictionary<string, int> typen = new Dictionary<string, int>();
            foreach (string name in TabellenNamen())
            {
                TabellenInfo t = Tabelle(name);
                int nummer = 0;
                foreach (KeyValuePair<string, string> s in t.Typen)
                {
                    Match m = Regex.Match(s.Value, @"^\s*(\w*)\s*(?:\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\))?");
                    string typ = m.Groups[1].Value.ToLowerInvariant();
                    int laenge = Regex.IsMatch(typ, "char$") ? -1 : Regex.IsMatch(typ, "text|image") ? 16 : typ == "bit" ? 1 : typ == "smallint" ? 2 : typ == "int" ? 4 : 8;
                    int id;
                    if (!typen.TryGetValue(typ, out id))
                    {
                        typen[typ] = id = typen.Count + 1;
                        // sys.types only gets a row for each base type that some table declares,
                        // numbered from 1 in order of first use, whereas SQL Server's sys.types
                        // lists every built-in type with its fixed ids.
                        Ausfuehren("insert into sys.types values (@p0, @p1, 4, 0, 0, @p2, 0, 0)", id, typ, laenge);
                    }
                    // is_nullable is always 1 here, while SQL Server gives 0 for NOT NULL columns.
                    // max_length is the declared length as written, so nvarchar(20) gives 20,
                    // where SQL Server counts bytes and gives 40.
                    Ausfuehren("insert into sys.columns values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, 1)", ObjektId(t.Name), s.Key, ++nummer, id,
                        m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : laenge, m.Groups[3].Success ? int.Parse(m.Groups[2].Value) : 0, m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0);
                }
            }
        }

        /// <summary> Object_id('NAME'): stabiler Hash des Tabellennamens </summary>
        internal static int ObjektId(string name)
        {
            uint h = 2166136261;
            foreach (char c in Regex.Replace(name ?? "", @"^\s*(dbo\.)?\[?|\]?\s*$", "", RegexOptions.IgnoreCase).ToUpperInvariant()) h = (h ^ c) * 16777619;
            return (int)(h & 0x7FFFFFFF);
        }
        #endregion

        #region Schreiben
        /// <summary>
        /// Speicherwert für die Spalte. Zahlen dürfen Text sein (aktuelle Kultur, invariant oder
        /// Dezimalkomma), Datumswerte werden Text yyyy-MM-ddTHH:mm:ss, leerer Text bei Zahl, Bit
        /// oder Datum wird NULL. Ungültige Werte werfen.
        /// </summary>
        internal object Speicherwert(TabellenInfo t, string spalte, object wert)
        {
            string text = wert as string;
            string typ = t.Basistyp(spalte);
            if (wert == null || wert is DBNull || (text != null && text.Trim() == "" && !Regex.IsMatch(typ, "char|text"))) return DBNull.Value;
            try
            {
                if (wert is DateTime || Regex.IsMatch(typ, "date"))
                    return (wert is DateTime ? (DateTime)wert : Datum(text ?? Convert.ToString(wert))).ToString(DatumFormat, CultureInfo.InvariantCulture);
                if (wert is bool && !Regex.IsMatch(typ, "char|text"))
                    return (bool)wert ? 1 : 0;
                bool b;
                if (typ == "bit")
                    return text != null && bool.TryParse(text.Trim(), out b) ? (b ? 1 : 0) : (Zahl(wert) != 0 ? 1 : 0);
                if (Regex.IsMatch(typ, "int$"))
                {
                    double ganz = Zahl(wert);
                    if (ganz != Math.Floor(ganz)) throw new FormatException();
                    return (long)ganz;
                }
                if (Regex.IsMatch(typ, "^(float|real|money|decimal|numeric)$")) return Zahl(wert);
                if (Regex.IsMatch(typ, "image|binary")) return wert;
                return Convert.ToString(wert, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                throw Fehler("Ungültiger Wert '{0}' für Feld {1}.{2}", wert, t.Name, spalte);
            }
        }

        /// <summary> Zahl aus Text (aktuelle Kultur, invariant, Dezimalkomma) oder Zahlentyp </summary>
        internal static double Zahl(object wert)
        {
            string text = wert as string;
            if (text == null) return Convert.ToDouble(wert, CultureInfo.InvariantCulture);
            double d;
            foreach (CultureInfo kultur in new[] { CultureInfo.CurrentCulture, CultureInfo.InvariantCulture, new CultureInfo("de-DE") })
                if (double.TryParse(text.Trim(), NumberStyles.Float, kultur, out d)) return d;
            throw new FormatException();
        }

        internal static DateTime Datum(string text)
        {
            DateTime d;
            if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out d) || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
            throw new FormatException();
        }

        internal static double D(object wert)
        {
            return wert == null || wert is DBNull ? 0 : Convert.ToDouble(wert, CultureInfo.InvariantCulture);
        }

        internal static string Text(object wert)
        {
            return wert == null || wert is DBNull ? "" : Convert.ToString(wert, CultureInfo.InvariantCulture).Trim();
        }

        /// <summary> Größte ganze Zahl in der ersten Spalte + 1, mindestens start </summary>
        internal long NaechsteNummer(string sql, long start, params object[] werte)
        {
            string[] namen;
            long max = start - 1, n;
            foreach (object[] z in Abfrage(sql, out namen, werte))
                if (long.TryParse(Text(z[0]), NumberStyles.None, CultureInfo.InvariantCulture, out n) && n > max) max = n;
            return max + 1;
        }

        /// <summary>
        /// Fügt eine Zeile ein; ein leerer Schlüssel bekommt die nächste freie Nummer, fehlende
        /// Zeitstempel die aktuelle Zeit. Liefert die rowid.
        /// </summary>
        internal long Einfuegen(TabellenInfo t, IDictionary<string, object> werte)
        {
            Dictionary<string, object> w = new Dictionary<string, object>(werte, StringComparer.OrdinalIgnoreCase);
            object schluessel;
            if (t.Schluessel != null && (!w.TryGetValue(t.Schluessel, out schluessel) || Text(schluessel) == ""))
                w[t.Schluessel] = Speicherwert(t, t.Schluessel, NaechsteNummer(string.Format("select \"{0}\" from \"{1}\"", t.Schluessel, t.Name), 1));
            foreach (string zeit in new[] { "AngelegtAm", "BearbeitetAm", "GeaendertAm" })
                if (t.Spalte(zeit) != null && !w.ContainsKey(zeit)) w[t.Spalte(zeit)] = DateTime.Now.ToString(DatumFormat, CultureInfo.InvariantCulture);
            List<string> spalten = new List<string>(), platz = new List<string>();
            foreach (string s in w.Keys)
            {
                platz.Add("@p" + spalten.Count);
                spalten.Add("\"" + s + "\"");
            }
            Ausfuehren(string.Format("insert into \"{0}\" ({1}) values ({2})", t.Name, string.Join(",", spalten), string.Join(",", platz)), new List<object>(w.Values).ToArray());
            return Convert.ToInt64(Wert("select last_insert_rowid()"));
        }

        /// <summary> Ändert Zeilen; die bedingung nutzt {0}, {1} ... für bedingungWerte </summary>
        internal void Aendern(TabellenInfo t, IDictionary<string, object> werte, string bedingung, params object[] bedingungWerte)
        {
            Dictionary<string, object> w = new Dictionary<string, object>(werte, StringComparer.OrdinalIgnoreCase);
            foreach (string zeit in new[] { "BearbeitetAm", "GeaendertAm" })
                if (t.Spalte(zeit) != null && !w.ContainsKey(zeit)) w[t.Spalte(zeit)] = DateTime.Now.ToString(DatumFormat, CultureInfo.InvariantCulture);
            List<object> parameter = new List<object>(w.Values);
            List<string> zuweisungen = new List<string>();
            foreach (string s in w.Keys) zuweisungen.Add(string.Format("\"{0}\" = @p{1}", s, zuweisungen.Count));
            string[] platz = new string[bedingungWerte.Length];
            for (int i = 0; i < platz.Length; i++)
            {
                platz[i] = "@p" + parameter.Count;
                parameter.Add(bedingungWerte[i]);
            }
            Ausfuehren(string.Format("update \"{0}\" set {1} where {2}", t.Name, string.Join(", ", zuweisungen), string.Format(bedingung, platz)), parameter.ToArray());
        }
        #endregion

        #region Kalkulation
        /// <summary>
        /// Kalkulations- und Listenpreis aus ARKALK. Basis ist der EK nach AutoKalk (M mittlerer,
        /// L kleinster, G größter, Z letzter, sonst ESPreis); die Aufschläge kommen aus dem Schema
        /// in KALKULAT, ohne Schema aus ARKALK. Der Listenpreis wird nur bei AutoLP "A" berechnet.
        /// </summary>
        internal double[] Kalkulation(string artikelnummer)
        {
            Dictionary<string, object> k = Zeile("select a.*, s.AufESRel, s.AufESAbs, s.AufKPRel, s.AufKPAbs, s.AutoLP from ARKALK a left join KALKULAT s on s.Nummer = a.Kalkschema where a.Artikelnummer = @p0", artikelnummer);
            if (k == null) return null;
            bool schema = Text(k["Kalkschema"]) != "";
            int art = "MLGZ".IndexOf(Text(k["AutoKalk"]).PadRight(1)[0]);
            string basis = art < 0 ? "ESPreis" : new[] { "MittlererEK", "KleinsterEK", "GroessterEK", "LetzterEK" }[art];
            double kp = D(k[basis]) * (100 + D(k[schema ? "AufESRel" : "AufschlagES"])) / 100 + D(k[schema ? "AufESAbs" : "AufschlagESAbs"]);
            double lp = kp * (100 + D(k[schema ? "AufKPRel" : "AufschlagKP"])) / 100 + D(k[schema ? "AufKPAbs" : "AufschlagKPAbs"]);
            return new[] { kp, Text(k[schema ? "AutoLP" : "AutoLPreis"]) == "A" ? lp : D(k["Listenpreis"]) };
        }

        /// <summary> Kalkulationspreis, gerundet auf log10(faktor) Stellen, oder null ohne ARKALK </summary>
        internal object Kalkpreis(string artikelnummer, double faktor)
        {
            double[] k = Kalkulation(artikelnummer);
            if (faktor <= 0) faktor = 100;
            return k == null ? null : (object)(Math.Round(k[0] * faktor, MidpointRounding.AwayFromZero) / faktor);
        }

        internal double Listenpreis(string artikelnummer)
        {
            double[] k = Kalkulation(artikelnummer);
            return k == null ? 0 : Math.Round(k[1], 2, MidpointRounding.AwayFromZero);
        }

        /// <summary> Steuersatz des Steuercodes am Datum </summary>
        internal double Steuersatz(object steuercode, DateTime datum)
        {
            return D(Wert("select Steuer from USDETAIL where Steuercode = @p0 and (GueltigAb is null or GueltigAb <= @p1) order by GueltigAb desc limit 1", steuercode, datum));
        }
        #endregion
    }

    /// <summary> SL_fnKalkpreis(Artikelnummer, Datum, Waehrung, Rundungsfaktor); Datum und Währung bleiben unbeachtet </summary>
    [SqliteFunction(Name = "SL_fnKalkpreis", Arguments = 4, FuncType = FunctionType.Scalar)]
    internal sealed class KalkpreisFunktion : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return Datenbank.Aktiv == null || args[0] is DBNull ? null : Datenbank.Aktiv.Kalkpreis(Convert.ToString(args[0]), Datenbank.D(args[3]));
        }
    }

    /// <summary>
    /// Any name gets a number, even a table that doesn't exist. SQL Server's OBJECT_ID returns NULL
    /// for an unknown object.
    /// </summary>
    [SqliteFunction(Name = "Object_id", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class ObjectIdFunktion : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return Datenbank.ObjektId(Convert.ToString(args[0]));
        }
    }

    /// <summary> Schema_name(schema_id): 4 ist sys, sonst dbo </summary>
    [SqliteFunction(Name = "Schema_name", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class SchemaNameFunktion : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            // Every id other than 4 gives "dbo", even one that names no schema. SQL Server's
            // SCHEMA_NAME returns NULL for an unknown id.
            return Datenbank.D(args[0]) == 4 ? "sys" : "dbo";
        }
    }
}
