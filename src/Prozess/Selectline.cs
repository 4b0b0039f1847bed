/*
 * Connects to the ERP through its COM automation object AppClass, reads articles and customers
 * from it one record per call as Daten trees, and writes incoming orders back as documents
 * (Belege) and new customers. The singleton holds the COM session, the open cursor queries for
 * articles and customers, and caches (document types, column types, quantity discount rows) that
 * later calls depend on. SelectlineVerbinden must run first: it logs in, probes whether boolean
 * filters need the numeric or the 'true' form, and reads the version options and the rounding
 * setting. SelectlineMandantAuswahl then loads the document types that the document and customer
 * filters use. GetArtikel, GetKunden and GetAllArtikel are called in a loop; each call advances a
 * shared cursor and returns null at the end, while helper methods run their own queries built with
 * the Sql helper and append child nodes. Most failures are logged and recorded in the inherited
 * Fehler flag rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using log4net;
using Microsoft.Win32;
using WelviTix.Konverter;
using WelviTix.Schema;
using XFakt;
using System.Collections;
using WelviTix.Transfer;
using WelviTix.Daten;
using System.Linq;

namespace WelviTix.Prozess
{
    /// <summary>
    /// Single instance reached through Instance. Besides its own fields it reads the inherited
    /// members Fehler, Test, Where and LetzteUebertragung. The articles and customers it returns
    /// depend on the cursor state kept in sqlArtikel and sqlKunden, so callers should drive one
    /// loop at a time.
    /// </summary>
    public class Selectline : Prozess
    {
        /// <summary>
        /// Logger named after this type through reflection. Most catch blocks below do not rethrow;
        /// they write a warning here with the failing SQL text appended, so this log is where query
        /// errors show up.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary> Maximale Länge der Aliase in SQL </summary>
        private const int cintMaxAliasLaenge = 25;

        // Feld für einzige Instance
        private static volatile Selectline instance;

        /// <summary>
        /// COM application object; null means there is no session. SelectlineVerbinden creates it
        /// and SelectlineBeenden releases and clears it. Nearly every other method dereferences it
        /// without a null check, so they need an open session.
        /// </summary>
        private AppClass oXFakt;
        /// <summary>
        /// Cursor shared by GetArtikel and GetAllArtikel across calls. It is null between runs; a
        /// call on null makes Next() throw, and that exception is what starts a new query. Because
        /// both methods use this one field, running them interleaved would advance the same cursor.
        /// </summary>
        private OleQuery sqlArtikel;
        /// <summary>
        /// Cursor for GetKunden, used the same way: null starts a new customer query, an open
        /// cursor is advanced by one row per call, and reaching the end closes it and sets it back
        /// to null.
        /// </summary>
        private OleQuery sqlKunden;

        // Variablen
        private string strKuerzel;
        /// <summary>
        /// Password passed to Login together with the user short name; the setter trims it.
        /// </summary>
        private string strPasswort;
        /// <summary>
        /// Requested client. SelectlineMandantAuswahl passes it to GetMandant and then overwrites
        /// it with the client the server actually opened. AddBeleg refuses to run while it is an
        /// empty string.
        /// </summary>
        private string strMandant;
        /// <summary>
        /// Connection flag. It is set true after Login and after a client is chosen, and false when
        /// the session is released or connecting fails. Callers read it through Aktiv.
        /// </summary>
        private bool boolAktiv;
        /// <summary>
        /// Placeholder values for the customer lookup. GetKunde sets it to the billing address of
        /// the current order right before Regex.Replace calls PlatzhalterErsetzen, which reads it.
        /// It keeps the last order's address afterwards.
        /// </summary>
        private SortedList arrPlatzhalter;
        /// <summary>
        /// FTP client for document uploads in GetArtikelDokumente. It must be set through the Ftp
        /// property before articles are read with DokumenteUebertragen enabled, because that method
        /// calls it without a null check.
        /// </summary>
        private Ftp oFtp;

        private string lsDirMediumBild = Path.Combine(Application.CommonAppDataPath, @"Medium\Bild\");

        /// <summary> Message if selectline ist active </summary>
        public string strMessageSelectlineAktiv = "Selectline COM Server aktiv";
        /// <summary> Message if selectline is not active </summary>
        public string strMessageSelectlineInaktiv = "Selectline COM Server inaktiv";

        /// <summary>
        /// WHERE fragment for the shop flag, always prefixed with a table alias such as 'ART.'.
        /// SelectlineVerbinden switches it to 'ShopAktiv=true' when the probe query with '=1'
        /// fails, and all later article and customer filters then use the switched form.
        /// </summary>
        private string strWhereShopAktiv = "ShopAktiv=1";
        /// <summary>
        /// Language code put on the language-neutral Text and Merkmal nodes. GetArtikel replaces it
        /// with any token of SelectlineSprachen that contains no hyphen; the last such token wins.
        /// </summary>
        private string strSpracheMandant = "de";
        /// <summary>
        /// Client currency, read from the WAEHRUNG client field on connect. It labels the list
        /// price and the computed group prices and is passed to SL_fnKalkpreis. A group price row
        /// in any other currency takes the foreign-currency branch in GetArtikelPreise.
        /// </summary>
        private string strMandantWaehrung = "EUR";
        /// <summary>
        /// Language map filled by GetArtikel. The key is the short code after the hyphen and the
        /// value is the ERP language before it, so the token 'E-en' gives key 'en' and value 'E'.
        /// GetArtikelText queries ARTBEZ by the value and tags nodes with the key; a repeated short
        /// code makes Add throw.
        /// </summary>
        SortedList arrSprachen = new SortedList();
        /// <summary>
        /// When false, GetArtikel skips GetArtikelBild entirely, so no Bild nodes are produced.
        /// </summary>
        private bool bilderUebertragen = true;
        /// <summary>
        /// Decimal places PrepareValue uses for every double written into the document JSON; 2
        /// turns 3.14159 into 3.14.
        /// </summary>
        private int nachkommastellen = 2;

        /// <summary>
        /// Separators for the field list in GetDatenliste. With RemoveEmptyEntries, 'Nummer, Name'
        /// yields the two names and no empty entry between the comma and the space.
        /// </summary>
        private char[] fieldSeparators = new char[] { ',', ' ' };

        // Selectline-Version
        System.Version versionSL;

        /// <summary>
        /// Option name to value, parsed by LiesOptionen from the server's 'name;value' lines.
        /// GetArtikelLetzteUebertragung reads the major version from it. It is cleared on every
        /// reconnect because Add throws on a repeated name.
        /// </summary>
        SortedList<string, string> optionen = new SortedList<string, string>();

        /// <summary>
        /// True while the backend accepts the numeric shop filter. When false, DateToString writes
        /// US-style dates instead of ISO, and the document filter in GetKundenLetzteUebertragung
        /// drops isnull().
        /// </summary>
        private bool isSQL = true;

        /// <summary>
        /// Document type code to a list of that type's properties, filled by readBelegarten after a
        /// client is chosen. Its keys form the Belegtyp IN list of the document queries, so
        /// documents are read only for the types listed here.
        /// </summary>
        private SortedList arrBelegarten = new SortedList();

        /// <summary>
        /// Extra condition added to the base price query and to the scale price query when it is
        /// not an empty string; the setter trims it.
        /// </summary>
        private string wherePreis;

        /// <summary>
        /// Position free-field names that go through SetFreiesFeld; any other free key goes through
        /// PutExtraField. The match ignores case, so 'frei1' counts as Frei1.
        /// </summary>
        private string[] freieFelderBelegp = new string[] { "Frei1", "Frei2", "FreiDatum", "FreiZahl" };

        /// <summary> Datentypen </summary>
        private SortedList<string, SortedList<string, object>> TabelleDatentypen = new SortedList<string, SortedList<string, object>>();

        /// <summary>
        /// Ten to the power of the configured price decimals, read from MANDANT.INI by
        /// ErmittleMandanteneinstellungen; the default 100 stands for two decimals. It is passed to
        /// SL_fnKalkpreis when prices are computed.
        /// </summary>
        private int rundungFaktor = 100;

        /// <summary>
        /// Cache of all quantity discount steps. It is loaded on the first GetRabattstaffel call
        /// and never cleared, so later changes in the ERP are not seen by this instance.
        /// </summary>
        private List<Rabatt> RabattstaffelListe;

        #region singleton implementation
        #region privater Konstruktor
        /// <summary>
        /// Privater Konstruktor. Diese Klasse kann nicht instanziert werden, sie muss sich selbst instanzieren.
        /// </summary>
        private Selectline() {}
        #endregion
        #region Eigenschaft mit einziger Instanz dieser Klasse
        /// <summary>
        /// Liefert die einzige Instanz der Klasse Selectline.
        /// </summary>
        public static Selectline Instance
        {
            // Synchronized makes the getter take a lock, so two threads cannot both see null and
            // create two instances.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                // Created on first access only. The constructor does nothing, so the instance has
                // no COM session until SelectlineVerbinden is called.
                if (instance == null)
                {
                    instance = new Selectline();
                }
                return instance;
            }
        }
        #endregion
        #endregion

        #region Destruktor
        /// <summary>
        /// Finalizer: releases the COM session through SelectlineBeenden if it is still open when
        /// the object is collected. The static field keeps the singleton alive, so this runs at the
        /// earliest at process end.
        /// </summary>
        ~Selectline()
        {
            SelectlineBeenden();
        }
        #endregion

        #region public Eigenschaften

        /// <summary>
        /// Trims on set; assigning null throws a NullReferenceException from Trim. After a client
        /// is chosen it holds the user name the server reports.
        /// </summary>
        public string Kuerzel
        {
            get
            {
                return this.strKuerzel;
            }
            set
            {
                this.strKuerzel = value.Trim();
            }
        }

        /// <summary>
        /// Passed to Login together with Kuerzel. Trimmed on set; null throws.
        /// </summary>
        public string Passwort
        {
            get
            {
                return this.strPasswort;
            }
            set
            {
                this.strPasswort = value.Trim();
            }
        }
        /// <summary>
        /// Trimmed on set. SelectlineMandantAuswahl replaces it with the client name the server
        /// reports.
        /// </summary>
        public string Mandant
        {
            get
            {
                return this.strMandant;
            }
            set
            {
                this.strMandant = value.Trim();
            }
        }
        /// <summary>
        /// Reflects boolAktiv. Setting it changes only the flag, not the COM session.
        /// </summary>
        public bool Aktiv
        {
            get
            {
                return this.boolAktiv;
            }
            set
            {
                this.boolAktiv = value;
            }
        }

        /// <summary> Ftp instance </summary>
        public Ftp Ftp
        {
            get
            {
                return this.oFtp;
            }
            set
            {
                this.oFtp = value;
            }
        }

        /// <summary>
        /// Upload pictures
        /// </summary>
        public bool BilderUebertragen
        {
            get
            {
                return this.bilderUebertragen;
            }
            set
            {
                this.bilderUebertragen = value;
            }
        }

        /// <summary>
        /// Zusätzliche Filter für den Preis
        /// </summary>
        public string WherePreis
        {
            get
            {
                return this.wherePreis;
            }
            set
            {
                // Trimmed on set, so assigning null throws.
                this.wherePreis = value.Trim();
            }
        }
        #endregion

        #region public Funktionen
        /// <summary>
        /// Looks up where the COM server is installed: first the ProgID's CLSID under
        /// HKLM\Software\Classes, then that CLSID's LocalServer32 default value. Returns '' when
        /// the ProgID is not registered. Returns null when the CLSID has no LocalServer32 key,
        /// because Registry.GetValue then returns the default value given, which is null.
        /// </summary>
        public static string SelectlineInfo()
        {
            string strProgId = @"XFakt.App";
            string strClsid = "";
            string strExe = "";

            strClsid = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Classes\" + strProgId + @"\CLSID", "", null);
            if (strClsid != null)
            {
                strExe = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Classes\CLSID\" + strClsid + @"\LocalServer32", "", null);
            }
            return strExe;
        }

        /// <summary>
        /// SelectLine-Verbindung aufbauen
        /// </summary>
        public void SelectlineVerbinden()
        {
            // Wait cursor while connecting. The AppStarting cursor at the end is set on both the
            // success and the failure path, since failures are caught inside.
            Funktionen.CursorWechseln(Cursors.WaitCursor);

            #region Selectline-Verbindung erzeugen
            // Connects only once: while oXFakt is held, a second call does nothing, even if the
            // login data has changed.
            if (oXFakt == null)
            {
                try
                {
                    oXFakt = new AppClass();
                    // Polls the server until it reports ready, pumping Windows messages so the UI
                    // keeps painting; there is no time limit on this wait.
                    while (!oXFakt.ApplicationReady())
                    {
                        Application.DoEvents();
                    }
                    // Login uses the trimmed Kuerzel and Passwort. A rejected login throws and
                    // ends in the catch below, which releases the object again.
                    oXFakt.Login(Kuerzel, Passwort);
                    string strOptionen = @"Stiller Modus;1";
                    // Sets a server option in the same 'name;value' form that LiesOptionen parses.
                    oXFakt.SetzeOptionen(strOptionen);
                    boolAktiv = true;

                    // Probe query: selects ART.ShopAktiv with the numeric filter 'ShopAktiv=1'.
                    // Whether it opens decides which filter form every later query uses.
                    Sql sql = new Sql();
                    sql.AddSelect("ART", new string[] { "ShopAktiv" });
                    sql.AddWhere("ART." + this.strWhereShopAktiv);
                    string strSql = sql.GetSql();

                    #region auf SQL testen
                    // If opening fails, the backend is taken to need 'ShopAktiv=true'. isSQL then
                    // also switches the date format and the null handling elsewhere.
                    try
                    {
                        this.sqlArtikel = oXFakt.CreateQuery("");
                        this.sqlArtikel.SetSqlText(strSql);
                        this.sqlArtikel.OpenSql();
                        this.sqlArtikel.CloseSql();
                        // Cleared so that the first GetArtikel call finds null, lets Next() throw
                        // and builds the real article query.
                        this.sqlArtikel = null;
                    }
                    catch
                    {
                        this.strWhereShopAktiv = "ShopAktiv=true";
                        this.isSQL = false;
                    }
                    #endregion

                    // Must run before anything reads versionSL or the version option: GetKunden,
                    // SetMemoFelder, GetMemoFelder, GetArtikelDokumente and
                    // GetArtikelLetzteUebertragung all compare against them.
                    LiesOptionen();

                    // Client currency as text, used as the base currency of all prices built in
                    // GetArtikelPreise.
                    this.strMandantWaehrung = oXFakt.GetMandField("WAEHRUNG").ToString();
                    // Reads the rounding factor. An exception from its query also lands in the
                    // catch below and drops the connection.
                    this.ErmittleMandanteneinstellungen();

                }
                catch (Exception ex)
                {
                    // Any failure in the steps above releases the COM object and leaves boolAktiv
                    // false. The caller sees only the log entry, not an exception.
                    SelectlineBeenden();
                    boolAktiv = false;
                    log.Error("Keine Verbindung zur SelectLine", ex);
                }
            }
            #endregion
            Funktionen.CursorWechseln(Cursors.AppStarting);
        }

        private void LiesOptionen()
        {
            // Parameter, z.B. Versionsnummer auslesen

            ArrayList arrParameterAusfiltern = new ArrayList();
            // Cleared first because SortedList.Add throws on a name that is already present, which
            // would happen on a reconnect.
            this.optionen.Clear();

            arrParameterAusfiltern.Add(@"System.Version.Hauptversion");
            arrParameterAusfiltern.Add(@"System.Version.Unterversion1");
            arrParameterAusfiltern.Add(@"System.Version.Unterversion2");

            string strParameterAusfiltern = Funktionen.Implode("\n", arrParameterAusfiltern);

            // The ref string goes in as newline-separated option names and comes back from the
            // server as 'name;value' lines. Example: lines '...Hauptversion;14',
            // '...Unterversion1;2' and '...Unterversion2;1' give versionSL 14.2.1.
            oXFakt.LiesOptionen(ref strParameterAusfiltern);

            // Splits on runs of CR and LF, so CRLF line ends and blank lines produce no empty
            // entries in the middle. An empty first or last entry is skipped below.
            string[] fields = Regex.Split(strParameterAusfiltern, "[\\r\\n]+");

            string[] setting;
            foreach (string field in fields)
            {
                if (field.Length == 0) continue;
                setting = field.Split(new char[] { ';' });
                // The value is the part after the first ';' and before any second one ('a;b;c'
                // gives 'b'). A line without ';' throws IndexOutOfRangeException, and a repeated
                // name throws on Add.
                optionen.Add(setting[0], setting[1]);
            }

            // A missing version option makes the indexer throw KeyNotFoundException, and a
            // non-numeric value makes ToInt32 throw. Either exception propagates to
            // SelectlineVerbinden, which then disconnects.
            versionSL = new System.Version(Convert.ToInt32(optionen["System.Version.Hauptversion"]), Convert.ToInt32(optionen["System.Version.Unterversion1"]), Convert.ToInt32(optionen["System.Version.Unterversion2"]));
        }

        protected void ErmittleMandanteneinstellungen()
        {
            string sql = "";
            // Reads the FAKTEP entry of block RUNDUNG among the client's MANDANT.INI rows.
            // string.Format without arguments only returns the literal, so the query has no
            // parameters.
            sql = string.Format(@"
                SELECT *
                FROM INIFILES
                WHERE IniFileName = 'MANDANT.INI'
	                AND Block = 'RUNDUNG'
	                AND Eintrag = 'FAKTEP'
            ");
            OleQuery tabellen = oXFakt.CreateQuery("");
            tabellen.SetSqlText(sql);
            try
            {
                tabellen.OpenSql();
                tabellen.First();

                // The loop body ends with break, so only the first matching row is used and the
                // loop works as an if. Without a row, rundungFaktor keeps its previous value (100
                // at start).
                while (!Convert.ToBoolean(tabellen.EoF()))
                {
                    // Wert is a count of decimal places turned into a factor: '3' gives 10^3 =
                    // 1000. Math.Pow returns a double, and Convert.ToInt32 rounds it to the
                    // nearest integer.
                    this.rundungFaktor = Convert.ToInt32(Math.Pow(10, Convert.ToDouble(tabellen.GetField("Wert"))));
                    break;
                }
            }
            finally
            {
                // CloseSql runs even when OpenSql or the conversion throws; the exception still
                // propagates to the caller.
                tabellen.CloseSql();
            }
        }

        protected bool ErmittleTabelleDatentypen(string tabelle)
        {
            Sql sql = new Sql();
            // Reads column names and type names of one table from the SQL Server catalog
            // (sys.columns joined to sys.types through Object_id) and caches them, lowercased, in
            // TabelleDatentypen under the lowercased table name. Object_id returns NULL for an
            // unknown table, so the query then returns no rows. Returns true when the table is
            // cached.
            string strSql = string.Format(@"
                SELECT c.NAME                   AS column_name,
                       c.column_id,
                       Schema_name(t.schema_id) AS type_schema,
                       t.NAME                   AS type_name,
                       t.is_user_defined,
                       t.is_assembly_type,
                       c.max_length,
                       c.PRECISION,
                       c.scale
                FROM   sys.columns AS c
                       JOIN sys.types AS t
                         ON c.user_type_id = t.user_type_id
                WHERE  c.object_id = Object_id('{0}')
                ORDER  BY c.NAME; 
            ", tabelle);

            OleQuery sqlSpalten = oXFakt.CreateQuery("");
            sqlSpalten.SetSqlText(strSql);
            try
            {
                sqlSpalten.OpenSql();
                sqlSpalten.First();
                // Column name to type name, both lowercased, e.g. 'frei1' to 'nvarchar'.
                // ConvertToColumnType and GetFreieFelderTabelle look columns up here.
                SortedList<string, object> columns = new SortedList<string, object>();
                while (!Convert.ToBoolean(sqlSpalten.EoF()))
                {
                    string column = sqlSpalten.GetField("column_name").ToString();
                    string type = sqlSpalten.GetField("type_name").ToString();
                    columns.Add(column.ToLower(), type.ToLower());
                    sqlSpalten.Next();
                }

                // A table with no columns is not cached, so every later lookup for it repeats this
                // catalog query and still finds nothing.
                if (Convert.ToInt32(sqlSpalten.RecordCount()) > 0)
                {
                    // Add throws if the key already exists; both callers check ContainsKey before
                    // calling.
                    TabelleDatentypen.Add(tabelle.ToLower(), columns);
                }
            }
            finally
            {
                sqlSpalten.CloseSql();
            }

            if (TabelleDatentypen.ContainsKey(tabelle.ToLower()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// SelectLine-Verbindung beenden
        /// </summary>
        public bool SelectlineBeenden()
        {
            // Releases the COM session, swallows any error from the release and always returns
            // true. Called without a session, it only toggles the cursor.
            Funktionen.CursorWechseln(Cursors.WaitCursor);

            #region Selectline-Verbindung beenden
            if (oXFakt != null)
            {
                try
                {
                    // ReleaseComObject decrements the runtime wrapper's reference count. The field
                    // is cleared afterwards so later calls see no session.
                    Marshal.ReleaseComObject(oXFakt);
                    oXFakt = null;
                    boolAktiv = false;
                }
                catch
                {
                }
            }
            #endregion
            Funktionen.CursorWechseln(Cursors.AppStarting);
            return true;
        }

        /// <summary>
        /// Selectline Mandant auswählen
        /// </summary>
        /// <param name="auswahl">0 = auswählen, 1 = wenn keine Auswahl nächsten aktiven Mandanten holen</param>
        /// <returns></returns>
        public bool SelectlineMandantAuswahl(int auswahl)
        {
            // Opens a client through GetMandant with the requested name and the mode in auswahl,
            // then copies back the client and user the server reports and loads the document
            // types. Any failure releases the whole session and returns false. Without a session
            // it does nothing and still returns true.
            if (oXFakt != null)
            {
                try
                {
                    oXFakt.GetMandant(Mandant, auswahl);
                    strMandant = oXFakt.Mandant();
                    strKuerzel = oXFakt.Benutzer();
                    boolAktiv = true;

                    // Must succeed here: GetKundeBeleg and GetKundenLetzteUebertragung build their
                    // Belegtyp filters from arrBelegarten.
                    readBelegarten();
                }
                catch
                {
                    // A failure here ends the session, so SelectlineVerbinden has to be called
                    // again before anything else works.
                    SelectlineBeenden();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Feld in einer Tabelle setzen
        /// </summary>
        /// <param name="oTabelle"></param>
        /// <param name="strFeld"></param>
        /// <param name="varWert"></param>
        private void SelectlinePutField(OleTable oTabelle, string strFeld, object varWert)
        {
            // Plain pass-through to OleTable.PutField; an exception for an unknown field reaches
            // the caller.
            oTabelle.PutField(strFeld, varWert);
        }

        /// <summary>
        /// Feld in einer Tabelle setzen
        /// </summary>
        /// <param name="oTabelle"></param>
        /// <param name="strFeld"></param>
        /// <param name="arrDaten"></param>
        private void SelectlinePutField(OleTable oTabelle, string strFeld, ref SortedList arrDaten)
        {
            // Writes the field only when the list has that key. A missing key is skipped without a
            // message, while a present key whose field does not exist still throws.
            if (arrDaten.ContainsKey(strFeld))
            {
                SelectlinePutField(oTabelle, strFeld, arrDaten[strFeld]);
            }
        }

        /// <summary>
        /// Belegarten aus der Selectline auslesen
        /// </summary>
        private void readBelegarten()
        {
            // Walks the server's document type collection by index from 0 to Count-1 and stores
            // six properties of each type under its type code.
            BelegTypen arrBelegtypen = oXFakt.GetBelegTypen();
            BelegTyp belegtyp;
            SortedList<string, object> arr = new SortedList<string, object>();
            for (int i = 0; i < arrBelegtypen.Count; i++)
            {
                // Each type keeps a list of its own.
                arr = new SortedList<string, object>();
                belegtyp = arrBelegtypen.get_BelegTyp(i);
                arr["AdressBlobKey"] = belegtyp.AdressBK;
                arr["BelegAuswer"] = belegtyp.AuswertKennzeichen;
                arr["Belegtyp"] = belegtyp.BelegTyp;
                arr["Bezeichung"] = belegtyp.Beschreibung;
                arr["EA"] = belegtyp.EAFaktor; // Einnahmen / Einkaufs-Kennzeichen
                arr["Umsatz"] = belegtyp.UmsatzKennzeichen;
                // Assignment through the indexer replaces an existing entry, so a repeated type
                // code keeps the last entry read instead of throwing.
                arrBelegarten[belegtyp.BelegTyp] = arr;
            }
        }

        /// <summary>
        /// Belegarten aus der Selectline auslesen
        /// </summary>
        private void readBelegartenSql()
        {
            // Reads the document types through SQL from BELARTEN instead of the COM collection:
            // only types with a code, not hidden and with a mask, ordered by their number. The
            // nine fields of each row are stored under their field names in the same arrBelegarten
            // map.
            Sql sql = new Sql();
            string strSql = "";

            OleQuery tabellen;
            SortedList<string, object> arr = new SortedList<string, object>();
            SortedList<string, string> arrFelder = new SortedList<string, string>();
            string field, belegtyp;
            string[] arrFelderBasis = new string[] { "Belegtyp", "Nummer", "Bezeichnung", "VorlagenBezeichnung", "AdressBlobKey", "Umsatz", "Lagerflag", "BelegAuswer", "EA" };
            // Maps each field name to itself: the sorted keys give the SELECT list and the values
            // give the names stored per type, so both stay in step.
            for (int i = 0; i < arrFelderBasis.Length; i++)
            {
                field = arrFelderBasis[i];
                arrFelder.Add(field, field);
            }
            sql.AddSelect("BELARTEN", arrFelder.Keys);
            // isnull is SQL Server syntax, so this variant needs a backend that accepts it.
            sql.AddWhere("isnull(BELARTEN.Belegtyp,'')!=''");
            sql.AddWhere("isnull(BELARTEN.Versteckt,0)=0");
            sql.AddWhere("isnull(BELARTEN.Maske,0)!=0");
            sql.AddOrder("BELARTEN.Nummer");
            strSql = sql.GetSql();
            tabellen = oXFakt.CreateQuery("");
            tabellen.SetSqlText(strSql);
            tabellen.OpenSql();
            tabellen.First();
            while (!Convert.ToBoolean(tabellen.EoF()))
            {
                // Fields are read by the 'BELARTEN_<field>' alias that SelectlineGetField builds.
                belegtyp = SelectlineGetField(ref tabellen, "BELARTEN", "Belegtyp").ToString();
                arr = new SortedList<string, object>();
                foreach (KeyValuePair<string, string> item in arrFelder)
                {
                    arr[item.Value] = SelectlineGetField(ref tabellen, "BELARTEN", item.Key);
                }
                arrBelegarten[belegtyp] = arr;
                tabellen.Next();
            }
            tabellen.CloseSql();
        }

        /// <summary>
        /// Neuen Kunde anlegen
        /// </summary>
        public string AddKunde(ref Daten.Beleg Beleg)
        {
            // Creates a customer from the order's billing address ('R') and, when present, its
            // delivery address ('L'). The number comes from SetNextKey when the command-line
            // argument kdnrermittlung is 'manuell', otherwise from DatensatzAnlegen, which fills
            // it by reference. Every address entry except Kundennummer is then written as text to
            // the KU record; fields the table lacks are logged and skipped. Returns the new
            // number.
            OleTable oTabelle;
            OleTable oTabelleAdress;
            SortedList arrDaten = null;
            string strNummer = "";

            // GetAdresse('R') must return an address; its Inhalt holds the field name and value
            // pairs written to the record.
            arrDaten = Beleg.GetAdresse("R").Inhalt;

            oTabelle = oXFakt.CreateTable("KU");

            // Option Kundennummer automatisch
            if (Convert.ToString(Kommandozeile.getArg("kdnrermittlung", "auto"))=="manuell")
            {
                // SetNextKey already appends and posts a KU row carrying the new number, and
                // FindKey below then positions on that row.
                strNummer = SetNextKey("KU", "Nummer");
            }
            else
            {
                // Empty field and value arrays: DatensatzAnlegen creates the record with defaults
                // only and returns its key in strNummer.
                string[] k = new string[] { };
                string[] w = new string[] { };
                oXFakt.DatensatzAnlegen("KU", ref strNummer, k, w);
            }
            
            #region Kundenadresse setzen
            // Positions the table on the new record so the following PutField calls edit it.
            oTabelle.FindKey(strNummer);

            string key;
            string value;
            foreach (DictionaryEntry arrDatum in arrDaten)
            {
                key = Convert.ToString(arrDatum.Key);
                value = Convert.ToString(arrDatum.Value);
                // Kundennummer is skipped because the record already carries the number just
                // assigned.
                if (key == "Kundennummer") continue;

                // Each field is tried on its own, so one unknown column costs only that field and
                // a warning.
                try
                {
                    oTabelle.PutField(key, value);
                }
                catch (Exception ex)
                {
                    log.WarnFormat("Feld '{0}' ist in der Adresse des Kunden nicht vorhanden ({1}).", key, ex.Message);
                }
            }

            // Post writes the edited fields; the table object is dropped afterwards.
            oTabelle.Post();
            oTabelle = null;
            #endregion

            // Lieferadresse ( falls in Belegdaten vorhanden )
            if (Beleg.GetAdresse("L") != null)
            {
                // Delivery addresses of a customer are keyed 'KUL' plus the customer number, e.g.
                // 'KUL10042'. GetKundeLieferadresse queries the same prefix to read them back.
                string strAdresstyp = "KUL" + strNummer;
                oTabelleAdress = oXFakt.CreateTable("AD");
                // Appends a new AD row and sets its type before the address fields are written.
                oTabelleAdress.Append();
                oTabelleAdress.PutField("Adresstyp", strAdresstyp);

                arrDaten = Beleg.GetAdresse("L").Inhalt;
                foreach (DictionaryEntry arrDatum in arrDaten)
                {
                    try
                    {
                        oTabelleAdress.PutField(Convert.ToString(arrDatum.Key), Convert.ToString(arrDatum.Value));
                    }
                    catch (Exception ex)
                    {
                        log.WarnFormat("Feld '{0}' ist in der Lieferadresse des Belegs nicht vorhanden ({1}).", arrDatum.Key, ex.Message);
                    }
                }
                arrDaten = null;
                oTabelleAdress.Post();
                oTabelleAdress = null;
            }

            // If strNummer is still '', AddBeleg treats that as a failed customer lookup.
            return strNummer;
        }

        /// <summary>
        /// Adds the entry as a string only when the key exists and its value is not null.
        /// Dictionary.Add throws if the same field name is added twice.
        /// </summary>
        private void addFieldIfExist(ref Dictionary<string, string> list, ref SortedList data, string field)
        {
            if (data.ContainsKey(field) && data[field] != null )
            {
                list.Add(field, data[field].ToString());
            }
        }

        /// <summary>
        /// Automatischer Kunden Anlegen mit KU_PKEY als Kundennummer
        /// </summary>
        /// <param name="Beleg"></param>
        /// <returns>KU_PKEY als Kundennummer</returns>
        protected string AddKundeAuto(ref Daten.Beleg Beleg)
        {
            // Builds the new customer from up to 13 billing-address fields and passes names and
            // values as two parallel arrays to DatensatzAnlegen, which returns the new key in
            // KundenUID. Fields missing from the address are left out rather than sent empty.
            SortedList arrDaten = null;
            arrDaten = Beleg.GetAdresse("R").Inhalt;

            Dictionary<string, string> Daten = new Dictionary<string, string>();
            addFieldIfExist(ref Daten, ref arrDaten, "Anrede");
            addFieldIfExist(ref Daten, ref arrDaten, "Vorname");
            addFieldIfExist(ref Daten, ref arrDaten, "Name");
            addFieldIfExist(ref Daten, ref arrDaten, "Zusatz");
            addFieldIfExist(ref Daten, ref arrDaten, "Strasse");
            addFieldIfExist(ref Daten, ref arrDaten, "Land");
            addFieldIfExist(ref Daten, ref arrDaten, "Plz");
            addFieldIfExist(ref Daten, ref arrDaten, "Ort");
            addFieldIfExist(ref Daten, ref arrDaten, "Telefon1");
            addFieldIfExist(ref Daten, ref arrDaten, "Telefon2");
            addFieldIfExist(ref Daten, ref arrDaten, "Telefon3");
            addFieldIfExist(ref Daten, ref arrDaten, "Fax");
            addFieldIfExist(ref Daten, ref arrDaten, "EMail");

            // Keys and Values of one Dictionary enumerate in the same order, so arrFelder[i] and
            // arrWerte[i] belong together.
            string[] arrFelder = new string[Daten.Count];
            Daten.Keys.CopyTo(arrFelder, 0);
            string[] arrWerte = new string[Daten.Count];
            Daten.Values.CopyTo(arrWerte, 0);

            string KundenUID = null;

            this.oXFakt.DatensatzAnlegen("KU", ref KundenUID, arrFelder, arrWerte);

            return KundenUID;
        }

        /// <summary>
        /// Vorhandenen Kunde aus Selectline ermitteln
        /// </summary>
        public string GetKunde(ref Daten.Beleg Beleg)
        {
            // Finds the customer for an order. The option BelegKundenerkennung holds a WHERE
            // fragment with {Field} placeholders, filled from the billing address. Exactly one
            // match returns its number; no match or several go to the fallback: the fixed customer
            // in BelegFehlerKunde if configured, else a newly created customer. Example:
            // "KUNDEN.Plz='{Plz}'" with Plz 12345 becomes "KUNDEN.Plz='12345'".
            Sql sql = new Sql();
            string strSql = "";
            OleQuery oQuery;
            string strKunde = "";

            // Must be set before the Regex.Replace below, since PlatzhalterErsetzen reads the
            // values from this field.
            arrPlatzhalter = Beleg.GetAdresse("R").Inhalt;

            sql.AddSelect("KUNDEN", new string[] { "Nummer" });

            // Each '{word}' is replaced by the escaped address value, or by '' when the address
            // has no such key, so an unknown placeholder turns into a comparison with an empty
            // string rather than an error.
            strSql = Regex.Replace(Option.GetOption("BelegKundenerkennung"), @"{\w+}", new MatchEvaluator(PlatzhalterErsetzen));

            sql.AddWhere(strSql);
            strSql = sql.GetSql();
            oQuery = oXFakt.CreateQuery("");
            oQuery.SetSqlText(strSql);

            // If the filter SQL does not open, recordCount stays 0 and Fehler is set, yet the
            // fallback below still runs and may create a customer.
            int recordCount = 0;
            try
            {
                oQuery.OpenSql();
                recordCount = Convert.ToInt32(oQuery.RecordCount());
            }
            catch
            {
                log.ErrorFormat("SQL Kundenfilter fehlerhaft: {0}", strSql);
                Fehler = true;
            }


            // Two or more matches count as no match: only a unique hit is used.
            if (recordCount == 1)
            {
                // Reads the 'KUNDEN_Nummer' alias, the Table_Field naming used throughout for
                // selected columns.
                strKunde = oQuery.GetField("KUNDEN_Nummer").ToString();
            }
            else if (Option.GetOption("BelegFehlerKunde") != "")
            {
                strKunde = Option.GetOption("BelegFehlerKunde");
            }
            else
            {
                strKunde = AddKunde(ref Beleg);
            }
            // Closed after the fallback, so a new customer is created while this query is still
            // open.
            oQuery.CloseSql();
            return strKunde;
        }

        /// <summary>
        /// Prüft, ob der Belegnummer in einem Belegtypen bereits existiert.
        /// </summary>
        /// <param name="belegtyp">Belegtyp</param>
        /// <param name="belegnummer">Belegnummer</param>
        /// <returns>True - falls noch nicht vorhanden und Zugriff erfolgreich</returns>
        public bool BelegnummerFrei(string belegtyp, string belegnummer)
        {
            // Checks that no document of the given type already has this number. Returns true only
            // when the query ran, found zero rows and Fehler is not set. Since Fehler is shared,
            // an error recorded earlier for the same order makes every number count as taken.
            Sql sql = new Sql();
            string strSql = "";
            sql.AddSelect("BELEG", new string[] { "Belegnummer" });
            sql.AddWhere(string.Format("BELEG.Belegtyp='{0}'", SqlString(belegtyp)));
            sql.AddWhere(string.Format("BELEG.Belegnummer='{0}'", SqlString(belegnummer)));
            strSql = sql.GetSql();
            OleQuery oQuery = oXFakt.CreateQuery("");
            oQuery.SetSqlText(strSql);

            int intAnzahl = 0;
            try
            {
                oQuery.OpenSql();
                intAnzahl = Convert.ToInt32(oQuery.RecordCount());
            }
            catch
            {
                log.ErrorFormat("Beleg konnte nicht geprüft werden: {0}", strSql);
                Fehler = true;
            }

            oQuery.CloseSql();
            // Any error sets Fehler, so a failed check answers 'not free'.
            if (intAnzahl == 0 && !Fehler) return true;

            return false;
        }

        /// <summary>
        /// Neuen Beleg anlegen
        /// </summary>
        public bool AddBeleg(Daten.Beleg Beleg)
        {
            // Writes one order into the ERP: customer lookup, then the document header with
            // number, address, currency, reference fields, billing and delivery address, price and
            // discount settings and free header fields; then save, reopen, write the BELEG_EXTRA
            // fields and add each position. Returns false when no session or client is open, when
            // no customer number results, or when a step after the header exists throws. Problems
            // with single fields or positions only log and may set Fehler.
            OleBeleg oBeleg = null;
            OlePos oPos = null;
            OleTable oTabelle;
            SortedList arrDaten = null;
            SortedList<string, string> arrKeyFelder;

            // Reset per order so that errors of earlier orders affect neither BelegnummerFrei nor
            // the caller's check.
            Fehler = false;

            // Prüfung, ob Selectline-Verbindung vorhanden ist
            if (oXFakt == null || strMandant == "") return false;

            // Runs before the header exists, so it may create a new customer even if the document
            // later fails.
            string strKunde = this.GetKunde(ref Beleg);
            if (strKunde == "")
            {
                log.ErrorFormat("Kunde kann nicht ermittelt bzw. nicht erzeugt werden! (Beleg {0})",Beleg.Nummer);
                Fehler = true;
                return false;
            }

            #region Belegkopf anlegen
            #region Belegnummer
            // Defaults to automatic numbering when the option is unset.
            if (Convert.ToBoolean(Option.GetOption("BelegNummerAutomatisch", "true")))
            {
                oBeleg = oXFakt.NeuerBelegAuto(Beleg.Typ, "");
            }
            else
            {
                string belegnummer = "";
                // The first suffix is a space, which Trim turns into '', so the plain shop Id is
                // tried first and then Id+'a' to Id+'z'. For Id '5001' the candidates are '5001',
                // '5001a' and so on up to '5001z', 27 in all.
                string suffixe = " abcdefghijklmnopqrstuvwxyz";
                foreach (char suffix in suffixe)
                {
                    string tempBelegnummer = Beleg.Id + suffix.ToString().Trim();
                    if (BelegnummerFrei(Beleg.Typ, tempBelegnummer))
                    {
                        belegnummer = tempBelegnummer;
                        break;
                    }
                }
                // If all 27 are taken, belegnummer stays '' and the call below is the same call as
                // on the automatic path.
                if (belegnummer=="")  log.WarnFormat("Belegnummer bereits vorhanden: {0}", Beleg.Id);

                oBeleg = oXFakt.NeuerBelegAuto(Beleg.Typ, belegnummer);
            }

            // The number actually assigned; the delivery address key, EditBeleg and the log
            // messages use this value, not the shop Id.
            Beleg.Nummer = Convert.ToString(oBeleg.GetField("Belegnummer"));
            #endregion
            #region Adresse
            // A customer number the document rejects is only logged; the document keeps whatever
            // address it already had.
            try
            {
                oBeleg.SetAdresse(strKunde);
            }
            catch (Exception ex)
            {
                log.WarnFormat("Kundennummer '{0}' kann im Beleg '{1}' nicht verwendet werden ({2})", strKunde, Beleg.Nummer, ex.Message);
            }
            #endregion
            // From here any exception aborts the order with false. Whatever was saved before the
            // failure stays in the ERP.
            try
            {
                #region Währung
                // An empty currency leaves the document in its default currency.
                if (Beleg.Waehrung != "") oBeleg.SetWaehrung(Beleg.Waehrung);
                #endregion
                // kann nach dem Anlegen verändert werden. Mit SetAdresse() wird das immer überschrieben
                oBeleg.PutField("UnserZeichen", Option.GetOption("BelegUnserZeichen"));
                // kann nach dem Anlegen verändert werden. Mit SetAdresse() wird das immer überschrieben
                if (!string.IsNullOrEmpty(Option.GetOption("BelegMitarbeiter"))) oBeleg.PutField("Mitarbeiter", (Option.GetOption("BelegMitarbeiter")));
                // Mitarbeiter and Vertreter are written only when their options hold a value; an
                // empty option keeps the value that came with the customer.
                if (!string.IsNullOrEmpty(Option.GetOption("BelegVertreter"))) oBeleg.PutField("Vertreter", (Option.GetOption("BelegVertreter")));
                #region Bestellnumer
                // ShopBestellnummer names the target of the shop Id: the value 'IhrAuftrag' uses
                // the dedicated setter, and any other value is taken as the name of a header
                // field.
                if (!string.IsNullOrEmpty(Option.GetOption("ShopBestellnummer")))
                {
                    if (Option.GetOption("ShopBestellnummer") == "IhrAuftrag")
                    {
                        oBeleg.SetIhrAuftrag(Beleg.Id);
                    }
                    else
                    {
                        oBeleg.PutField(Option.GetOption("ShopBestellnummer"), Beleg.Id);

                    }
                }
                #endregion
                #region Bestelldatum
                // Same pattern for the order date; only the date part is written, so the time of
                // day is dropped.
                if (!string.IsNullOrEmpty(Option.GetOption("ShopBestelldatum")))
                {
                    if (Option.GetOption("ShopBestelldatum") == "IhrAuftragVom")
                    {
                        oBeleg.SetIhrAuftragVom(Beleg.Datum.Date);
                    }
                    else
                    {
                        oBeleg.PutField(Option.GetOption("ShopBestelldatum"), Beleg.Datum.Date);
                    }
                }
                #endregion
                #region Zahlungstyp
                // The payment type is used as the payment condition code; an order without payment
                // data keeps the condition the document already has.
                if (Beleg.GetZahlung() != null && Beleg.GetZahlung().Typ != "") oBeleg.SetZahlungsbedingung(Beleg.GetZahlung().Typ);
                #endregion

                #region Kopfdaten
                // Billing fields go onto the header after SetAdresse, so the order's own values
                // replace those copied from the customer record. An unknown field name only logs a
                // warning.
                arrDaten = Beleg.GetAdresse("R").Inhalt;
                foreach (DictionaryEntry arrDatum in arrDaten)
                {
                    try
                    {
                        oBeleg.PutField(Convert.ToString(arrDatum.Key), Convert.ToString(arrDatum.Value));
                    }
                    catch (Exception ex)
                    {
                        log.WarnFormat("Feld '{0}' ist in der Rechnungsadresse des Belegs nicht vorhanden ({1}).", arrDatum.Key, ex.Message);
                    }
                }
                arrDaten = null;
                #endregion
                #region Lieferadresse ( falls in Belegdaten vorhanden )
                // The document's delivery address is stored under Adresstyp 'Q' + type + number,
                // e.g. type 'AU' and number '1234' give 'QAU1234'. GetKundeBelegLieferadresse
                // reads the same key.
                if (Beleg.GetAdresse("L") != null)
                {
                    string strAdresstyp = "Q" + Beleg.Typ + Beleg.Nummer;
                    oTabelle = oXFakt.CreateTable("AD");
                    // Searches by the Adresstypen index: an existing address row for this document
                    // is updated, otherwise a new row is appended.
                    oTabelle.SetIndex("Adresstypen");
                    if (!Convert.ToBoolean(oTabelle.FindKey(strAdresstyp)))
                    {
                        oTabelle.Append();
                        oTabelle.PutField("Adresstyp", strAdresstyp);
                    }
                    arrDaten = Beleg.GetAdresse("L").Inhalt;
                    foreach (DictionaryEntry arrDatum in arrDaten)
                    {
                        try
                        {
                            oTabelle.PutField(Convert.ToString(arrDatum.Key), Convert.ToString(arrDatum.Value));
                        }
                        catch (Exception ex)
                        {
                            log.WarnFormat("Feld '{0}' ist in der Lieferadresse des Belegs nicht vorhanden ({1}).", arrDatum.Key, ex.Message);
                        }
                    }
                    arrDaten = null;
                    oTabelle.Post();
                    oTabelle = null;
                }
                #endregion
                #region Preisgruppe
                // Price group 'L' is written as '0'; any other value is cut to its second
                // character, e.g. 'G3' gives '3'. A one-character value other than 'L' makes
                // Substring throw, which ends the order in the outer catch.
                if (Beleg.Preisgruppe != "")
                {
                    if (Beleg.Preisgruppe == "L")
                    {
                        // wegen SL COM-API Bug "L"
                        oBeleg.SetPreisgruppe("0");
                    }
                    else
                    {
                        oBeleg.SetPreisgruppe(Beleg.Preisgruppe.Substring(1,1));
                    }
                }

                // Price type and discount group are applied only when the order carries them.
                if (Beleg.Preistyp != "") oBeleg.SetPreistyp(Beleg.Preistyp);
                #endregion
                #region Rabattgruppe
                if (Beleg.Rabattgruppe != "") oBeleg.SetRabattGruppe(Beleg.Rabattgruppe);
                #endregion
                // NaN in Belegrabatt means no document discount; a value of 0 is still written.
                if (!double.IsNaN(Beleg.Belegrabatt)) oBeleg.SetBelegRabatt(Beleg.Belegrabatt);

                #region Extrafelder ( beim Anlegen wg. Ausgabe / Layout )
                // Free header data: Kopftext and Fusstext each add one trimmed line, Liefertermin
                // is parsed into a date, and every other key is written to the header field of
                // that name after conversion to the column type of table BELEG. A bad key or value
                // only logs a warning.
                if (Beleg.GetDaten("Frei") != null)
                {
                    arrDaten = Beleg.GetDaten("Frei").Inhalt;
                    foreach (DictionaryEntry arrDatum in arrDaten)
                    {
                        try
                        {
                            switch (arrDatum.Key.ToString())
                            {
                                case "Kopftext":
                                    if (arrDatum.Value.ToString().Trim().Length > 0)
                                    {
                                       oBeleg.AddKopftextLine(arrDatum.Value.ToString().Trim());
                                    }
                                    break;
                                case "Fusstext":
                                    if (arrDatum.Value.ToString().Trim().Length > 0)
                                    {
                                       oBeleg.AddFusstextLine(arrDatum.Value.ToString().Trim());
                                    }
                                    break;
                                case "Liefertermin":
                                    if (arrDatum.Value.ToString().Trim().Length > 0)
                                    {
                                       oBeleg.SetLiefertermin(Convert.ToDateTime(arrDatum.Value));
                                    }
                                    break;
                                default:
                                    string key = arrDatum.Key.ToString();
                                    // ConvertToColumnType loads the BELEG column types on first
                                    // use; for a float column it turns '1.5' into the current
                                    // culture's number text.
                                    oBeleg.PutField(key, ConvertToColumnType(arrDatum.Value, "beleg", key));
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            log.WarnFormat("Belegimport: Feld in freien Daten nicht vorhanden '{0}' oder ungültiger Wert '{1}' ({2})", arrDatum.Key.ToString(), arrDatum.Value.ToString(), ex.Message);
                        }
                    }
                }
                #endregion
                // Saving first and reopening with EditBeleg yields the stored document by type and
                // number. The positions are added to it and it is saved again at the end.
                oBeleg.Save();
                oBeleg = oXFakt.EditBeleg(Beleg.Typ, Beleg.Nummer);

                arrKeyFelder = new SortedList<string, string>();
                arrKeyFelder.Add("Belegtyp", Beleg.Typ);
                arrKeyFelder.Add("Belegnummer", Beleg.Nummer);
                // arrDaten here is the Frei list read above when the order had free header data,
                // else null, and the SortedList overload of SetMemoFelder returns at once on null.
                // Only keys that are columns of BELEG_EXTRA are written, to the row matched by
                // Belegtyp and Belegnummer.
                SetMemoFelder("BELEG_EXTRA", arrKeyFelder, arrDaten);
                #region Positionen
                foreach (Daten.Position position in Beleg.Positionen)
                {
                    arrDaten = position.Inhalt;
                    // Creates a line of the given position type on the reopened document.
                    oPos = oBeleg.CreatePos(position.Typ);

                    #region Artikel
                    // No article is set when Nummer is empty or missing. Convert.ToString(null) is
                    // '', so such a position is added without an article.
                    if (Convert.ToString(arrDaten["Nummer"]) != String.Empty)
                    {
                        try
                        {
                            oPos.SetArtikel(Convert.ToString(arrDaten["Nummer"]));
                        }
                        catch (Exception ex)
                        {
                            log.WarnFormat("Artikel nicht vorhanden: {0} ({1})", arrDaten["Nummer"], ex.Message);
                            try
                            {
                                // Fallback: the article from BelegFehlerArtikel is set, and both
                                // the server's description and the order's description get '
                                // (Original: <number>)' appended, so the unknown number stays
                                // visible on the document.
                                oPos.SetArtikel(Option.GetOption("BelegFehlerArtikel"));
                                oPos.SetBezeichnung(string.Format("{0} (Original: {1})", oPos.Bezeichnung, arrDaten["Nummer"]));
                                if (Convert.ToString(arrDaten["Bezeichnung"]) != String.Empty)
                                    arrDaten["Bezeichnung"] = string.Format("{0} (Original: {1})", Convert.ToString(arrDaten["Bezeichnung"]), arrDaten["Nummer"]);
                            }
                            catch (Exception exFehler)
                            {
                                log.ErrorFormat("Artikel nicht vorhanden (F): {0} ({1})", Option.GetOption("BelegFehlerArtikel"), exFehler.Message);
                                Fehler = true;
                                // If even the fallback article fails, the position is skipped
                                // before Save: the document lacks that line and Fehler reports it.
                                continue;
                            }
                        }
                    }
                    #endregion
                    // The quantity is passed as text with '.' replaced by ',', e.g. '2.5' becomes
                    // '2,5'.
                    oPos.SetEingabeMenge(Convert.ToString(arrDaten["Menge"]).Replace('.', ','));

                    // When BelegPositionStamm is true, the position keeps the values the server
                    // takes from the article master; only quantity, Termin and free fields are
                    // applied.
                    if (!Convert.ToBoolean(Option.GetOption("BelegPositionStamm")))
                    {
                        // Die Set-Methoden übergeben nicht-leere Strings an die Selectline, um bei der Übertragung von Positionen mit leerem Wert brauchbare Standardwerte zu setzen
                        if (Convert.ToString(arrDaten["Bezeichnung"]) != String.Empty) oPos.SetBezeichnung(Convert.ToString(arrDaten["Bezeichnung"]));
                        if (Convert.ToString(arrDaten["Zusatztext"]) != String.Empty) oPos.SetZusatz(Convert.ToString(arrDaten["Zusatztext"]));
                        if (Convert.ToString(arrDaten["Langtext"]) != String.Empty) oPos.Langtext=(Convert.ToString(arrDaten["Langtext"]));
                        #region Preis
                        // Numbers are parsed with the invariant culture, so the order data must
                        // use '.' as decimal separator, e.g. '19.90'.
                        if (arrDaten.ContainsKey("Preis")) oPos.SetEinzelPreis(Convert.ToDouble(arrDaten["Preis"], NumberFormatInfo.InvariantInfo));
                        #endregion
                        #region Rabatt
                        // Discounts are negated: an incoming 10 is passed as -10 to SetRabatt and
                        // to the Rabatt2 property.
                        if (arrDaten.ContainsKey("Rabatt")) oPos.SetRabatt(Convert.ToDouble(arrDaten["Rabatt"], NumberFormatInfo.InvariantInfo) * -1);
                        if (arrDaten.ContainsKey("Rabatt2")) oPos.Rabatt2 = (Convert.ToDouble(arrDaten["Rabatt2"], NumberFormatInfo.InvariantInfo) * -1);
                        #endregion
                        // Gesamtpreis is set after Einzelpreis and the discounts, so its value is
                        // written last.
                        if (arrDaten.ContainsKey("Gesamtpreis"))  oPos.SetGesamtPreis(Convert.ToDouble(arrDaten["Gesamtpreis"], NumberFormatInfo.InvariantInfo));
                        #region Mengeneinheit
                        // Units are set only when the key exists and is not empty; otherwise the
                        // article's units stay.
                        if (arrDaten.ContainsKey("Mengeneinheit") && Convert.ToString(arrDaten["Mengeneinheit"])!=String.Empty) oPos.SetMengenEinheit(Convert.ToString(arrDaten["Mengeneinheit"]));
                        #endregion
                        #region Preismengeneinheit
                        if (arrDaten.ContainsKey("Preismengeneinheit") && Convert.ToString(arrDaten["Preismengeneinheit"]) != String.Empty) oPos.SetPreisEinheit(Convert.ToDouble(arrDaten["Preismengeneinheit"], NumberFormatInfo.InvariantInfo));
                        #endregion
                    }
                    #region Termin
                    // An unreadable Termin only logs; the position is still saved.
                    try
                    {
                        if (arrDaten.ContainsKey("Termin") && Convert.ToString(arrDaten["Termin"]) != String.Empty) oPos.Termin = Convert.ToDateTime(arrDaten["Termin"]);
                    }
                    catch (Exception ex)
                    {
                        log.WarnFormat("Feld '{0}' enthält ungültigen Wert '{1}' ({2})", "Termin", Convert.ToString(arrDaten["Termin"]), ex.Message);
                    }
                    #endregion

                    #region Extrafelder
                    if (position.GetDaten("Frei") != null)
                    {
                        arrDaten = position.GetDaten("Frei").Inhalt;
                        foreach (DictionaryEntry arrDatum in arrDaten)
                        {
                            object val = arrDatum.Value;
                            try
                            {
                                // Names listed in freieFelderBelegp go through SetFreiesFeld and
                                // all other keys through PutExtraField; both values are first
                                // converted to the column type of table BELEGP.
                                if (freieFelderBelegp.Contains(arrDatum.Key.ToString(), StringComparer.OrdinalIgnoreCase))
                                    oPos.SetFreiesFeld(arrDatum.Key.ToString(), ConvertToColumnType(val, "belegp", arrDatum.Key.ToString()));
                                else
                                    oPos.PutExtraField(arrDatum.Key.ToString(), ConvertToColumnType(val, "belegp", arrDatum.Key.ToString()));
                            }
                            catch (Exception ex)
                            {
                                log.ErrorFormat("Extrafeld {0} in Belegpositionen nicht vorhanden ({1})", arrDatum.Key.ToString(), ex.Message);
                            }
                        }
                    }
                    #endregion

                    // Each position is saved on its own, so one failing free field does not stop
                    // it.
                    oPos.Save(1);
                    oPos = null;

                }
                // Final save after all positions. If it throws, the catch below returns false
                // although the header was already saved.
                oBeleg.Save();
                #endregion
            }
            catch (Exception ex)
            {
                // Logs the shop Id and the message only. The exception itself is not passed on,
                // and nothing written so far is removed.
                log.ErrorFormat("Beleg {0} kann nicht erstellt werden. ({1})", Beleg.Id, ex.Message);
                return false;
            }
            #endregion
            return true;
        }

        /// <summary>
        /// Artikel die mit der Defaultkonfiguration (String strWhereShopAktiv) von Selectline erstellt werden holen
        /// </summary>
        public WelviTix.Daten.Daten GetArtikel()
        {
            // Returns the next article per call. The first call builds and opens the article
            // query, later calls advance it, and null marks the end or Test mode. For the current
            // row it creates an Artikel node and runs the detail readers in a fixed order.
            // arrParameter maps free ART columns (option ArtikelFrei) to output names.
            SortedList<string, string> arrParameter = Funktionen.ParametersatzVerarbeiten(Option.GetOption("ArtikelFrei"));
            try
            {
                // Advances the open cursor. On the first call sqlArtikel is null and Next()
                // throws, which is the signal to build the query; the first row is then returned
                // without a Next call.
                this.sqlArtikel.Next();
            }
            catch
            {
                Sql sql = new Sql();
                sql.AddSelect("ART", new string[] { "Artikelnummer", "Bezeichnung", "Variantenartikel", "Gewicht", "Preisverweis", "Mengenstaffel", "ShopAktiv", "Rabattfaehig", "Preiseinheit", "Stueckliste", "Artikelgruppe" });
                // Optional columns named by options. SelectlineGetField later returns '' for an
                // empty option name instead of reading a field.
                sql.AddSelect("ART", Option.GetOption("SelectlineHersteller"));
                // The shop group column is selected under the alias SY_SelectlineShopgruppe, which
                // is why the group is read below with table 'SY'.
                sql.AddSelectMulti("ART", Option.GetOption("SelectlineShopgruppe"), "SY_SelectlineShopgruppe");
                sql.AddSelect("ART", Option.GetOption("SelectlineLoeschkennzeichenArtikel"));

                sql.AddSelect("ART", Option.GetOption("ProductIdFeld"));

                // Only free fields that exist in ART, checked against the cached catalog types,
                // are selected, so a misspelled option does not break the query.
                sql.AddSelect("ART", GetFreieFelderTabelle("ART", arrParameter));

                // Shop-active filter, on unless the option is set to false.
                if (Convert.ToBoolean(Option.GetOption("SelectlineDatenfilterArtikelShopaktiv", "true")))
                     sql.AddWhere("ART." + this.strWhereShopAktiv);

                sql.AddWhere(Where);
                // Change filter: '' on a first run, an IN list of changed articles otherwise, or
                // '1=0' when nothing changed, which makes the query return no rows.
                sql.AddWhere(GetArtikelLetzteUebertragung());

                sql.AddOrder("ART.Artikelnummer");
                string strSql = sql.GetSql();
                #region Artikelabfrage aus Selectline starten
                // A query that fails to open only logs and sets Fehler; the method then continues
                // with the query object that was not opened.
                try
                {
                    this.sqlArtikel = oXFakt.CreateQuery("");
                    this.sqlArtikel.SetSqlText(strSql);

                    this.sqlArtikel.OpenSql();
                    if (Test)
                        log.InfoFormat("SQL Abfrage erfolgreich: {0}", strSql);

                }
                catch
                {
                    log.WarnFormat("SQL Abfrage fehlerhaft: {0}", strSql);
                    Fehler = true;
                }
                // Test mode: the query is only opened and logged, then closed, and null ends the
                // loop after the first call.
                if (Test)
                {
                    this.sqlArtikel.CloseSql();
                    this.sqlArtikel = null;
                    return null;
                }
                #endregion

                #region Sprachenabfrage aus Option
                // Languages are read again with each new query from SelectlineSprachen. Tokens are
                // split on line breaks, commas, semicolons and spaces; 'X-y' maps short code y to
                // ERP language X, and a token without hyphen becomes the client language. Example:
                // 'de, E-en' gives client language 'de' and the entry en to E.
                arrSprachen.Clear();
                string[] arrSprache = Regex.Split(Option.GetOption("SelectlineSprachen"), "[\\r\\n,; ]+");
                string[] arrZeilenhalbieren;
                foreach (string s in arrSprache)
                {
                    arrZeilenhalbieren = Regex.Split(s, "[-]+");
                    if (arrZeilenhalbieren.Length == 2) arrSprachen.Add(arrZeilenhalbieren[1], arrZeilenhalbieren[0]);
                    // An empty option yields one empty token, which sets the client language to
                    // ''. Tokens that split into more than two parts are ignored.
                    if (arrZeilenhalbieren.Length == 1) this.strSpracheMandant = s;
                }
                #endregion
            }

            // End of the result: the cursor is closed and cleared, so the next call starts a new
            // query.
            if (Convert.ToBoolean(sqlArtikel.EoF()))
            {
                sqlArtikel.CloseSql();
                sqlArtikel = null;
                return null;
            }

            #region Artikel
            WelviTix.Daten.Daten artikel;
            try
            {
               artikel = new WelviTix.Daten.Daten("Artikel");
                log.DebugFormat("Artikel: {0}, Bezeichnung: {1}", sqlArtikel.GetField("ART_Artikelnummer"), sqlArtikel.GetField("ART_Bezeichnung"));

                artikel.AddAttribut("Nummer", sqlArtikel.GetField("ART_Artikelnummer"));

                // Gruppe is the shop group column, read through the SY alias.
                artikel.AddAttribut("Gruppe", SelectlineGetField(ref sqlArtikel, "SY", "SelectlineShopgruppe"));
                // Loeschen is 1 when the configured delete flag is true, and reversed when
                // SelectlineLoeschkennzeichenArtikelUmkehren is true; Convert.ToInt32 of a bool
                // gives 1 or 0.
                bool loeschUmkehren = Convert.ToBoolean(Option.GetOption("SelectlineLoeschkennzeichenArtikelUmkehren", "false"));
                if (loeschUmkehren)
                    artikel.AddAttribut("Loeschen", Convert.ToInt32(!Convert.ToBoolean(SelectlineGetField(ref sqlArtikel, "ART", Option.GetOption("SelectlineLoeschkennzeichenArtikel")))));
                else 
                artikel.AddAttribut("Loeschen", Convert.ToInt32(SelectlineGetField(ref sqlArtikel, "ART", Option.GetOption("SelectlineLoeschkennzeichenArtikel"))));
                // Rabattfaehig is stored both as attribute and as child node. GetRabatt reads the
                // attribute to skip quantity discounts for articles that take no discount.
                artikel.AddAttribut("Rabattfaehig", Convert.ToInt32(sqlArtikel.GetField("ART_Rabattfaehig")));
                artikel.AddAttribut("Stueckliste", sqlArtikel.GetField("ART_Stueckliste"));

                // Hersteller
                artikel.AddDaten(new WelviTix.Daten.Daten("Hersteller", SelectlineGetField(ref sqlArtikel, "ART", Option.GetOption("SelectlineHersteller"))));
                artikel.AddDaten(new WelviTix.Daten.Daten("Gewicht", sqlArtikel.GetField("ART_Gewicht")));
                artikel.AddDaten(new WelviTix.Daten.Daten("Preisverweis", sqlArtikel.GetField("ART_Preisverweis")));
                artikel.AddDaten(new WelviTix.Daten.Daten("Mengenstaffel", sqlArtikel.GetField("ART_Mengenstaffel")));
                artikel.AddDaten(new WelviTix.Daten.Daten("Variantenartikel", sqlArtikel.GetField("ART_Variantenartikel")));
                artikel.AddDaten(new WelviTix.Daten.Daten("Preiseinheit", sqlArtikel.GetField("ART_Preiseinheit")));
                artikel.AddDaten(new WelviTix.Daten.Daten("Rabattfaehig", Convert.ToInt32(sqlArtikel.GetField("ART_Rabattfaehig"))));
                artikel.AddDaten(new WelviTix.Daten.Daten("Artikelgruppe", sqlArtikel.GetField("ART_Artikelgruppe")));
                
                artikel.AddDaten(new WelviTix.Daten.Daten("ProduktId", SelectlineGetField(ref sqlArtikel, "ART", Option.GetOption("ProductIdFeld"))));

                #region GetArtikel Detailinfos
                // The order matters: GetArtikelPreisverweis corrects Preiseinheit,
                // GetArtikelSteuer adds the Steuer node that GetArtikelPreise reads, and
                // GetArtikelPreise sets the Kalkschema, Kalktyp and Rundung attributes that
                // GetStaffelPreise needs.
                GetArtikelPreisverweis(ref artikel);
                GetArtikelText(ref artikel);
                GetArtikelSteuer(ref artikel);
                GetArtikelLager(ref artikel);
                GetArtikelPreise(ref artikel);
                GetArtikelVarianten(ref artikel);
                GetArtikelZubehoer(ref artikel);
                // GetArtikelZubehoer_10 appends accessory numbers to the Gruppe attribute set
                // above, so it must follow the creation of that attribute.
                GetArtikelZubehoer_10(ref artikel);
                #endregion
                
                if (bilderUebertragen) GetArtikelBild(ref artikel);
               // The Freie node must exist before GetFreieFelderDaten and GetMemoFelder, which
               // look it up and add to it.
               artikel.AddDaten(new WelviTix.Daten.Daten("Freie"));
                GetFreieFelderDaten("ART", arrParameter, ref sqlArtikel, ref artikel);

                // ART_EXTRA fields for the same article number, escaped for the SQL literal.
                GetMemoFelder("ART_EXTRA", "ART_EXTRA.Artikelnummer='"+ SqlString(artikel.GetAttribut("Nummer")) +"'", arrParameter, ref artikel);

                // External fields and documents come last; the document step may upload files over
                // FTP.
                GetArtikelExterneFelder(ref artikel);
                GetArtikelDokumente(ref artikel);
                

            }
            catch (Exception)
            {
                // Any failure in the detail readers closes and clears the cursor and throws a new
                // generic exception; the original exception and its message are not passed on.
                sqlArtikel.CloseSql();
                sqlArtikel = null;
                throw(new Exception("SQL Abfrage(n) fehlerhaft"));
            }
            #endregion
            return artikel;
        }

        /// <summary>
        /// Holt die Artikelvarianten
        /// </summary>
        /// <param name="varArtikel"></param>
        private void GetArtikelVarianten(ref WelviTix.Daten.Daten varArtikel)
        {
            // For an article that belongs to a variant base (Variantenartikel), reads all articles
            // with the same base, joined with ARTVARI and ordered by number. It collects all their
            // numbers into a JSON Variantengruppe and picks the first one not deleted as
            // representative. For the article itself it builds the Merkmal text from its
            // characteristic values and sets the Variante attribute.
            Sql sql = new Sql();
            string strSql = "";


            OleQuery sqlBasis;
            OleQuery sqlVarianten;

             WelviTix.Daten.Daten variante = null;

            ArrayList Varianten = new ArrayList();

            string strArtikelnummer = varArtikel.GetAttribut("Nummer");
            string strVariantenartikel = varArtikel.GetWert("Variantenartikel");
            // An article without a base gets no Variante, Merkmal or Variantengruppe.
            if (strVariantenartikel == "") return;

            sql.AddSelect("ART", new string[] { "Artikelnummer", "ShopAktiv", "Variantenartikel" });
            sql.AddSelect("ART", Option.GetOption("SelectlineLoeschkennzeichenArtikel"));
            sql.AddSelect("ARTVARI", new string[] { "Typ" });

            sql.AddJoin("ARTVARI", "ARTVARI.Artikelnummer=ART.Artikelnummer");
            if (Convert.ToBoolean(Option.GetOption("SelectlineDatenfilterArtikelShopaktiv", "true")))
                sql.AddWhere("ART." + this.strWhereShopAktiv);
            sql.AddWhere(string.Format("ART.Variantenartikel='{0}'", SqlString(strVariantenartikel)));
            sql.AddWhere("not ART.Variantenartikel is null");
            sql.AddOrder("ART.Artikelnummer");

            // distinct removes the repeats the ARTVARI join produces, which yields one row per
            // characteristic of an article.
            strSql = sql.GetSql("distinct");
            sqlBasis = oXFakt.CreateQuery("");
            sqlBasis.SetSqlText(strSql);
            sqlBasis.OpenSql();
            // No matching rows, e.g. when the shop filter excludes all of them, also means no
            // Variantengruppe.
            if (Convert.ToInt32(sqlBasis.RecordCount()) == 0)
            {
                sqlBasis.CloseSql();
                return;
            }

            bool loeschUmkehren = Convert.ToBoolean(Option.GetOption("SelectlineLoeschkennzeichenArtikelUmkehren", "false"));

            sqlBasis.First();

            bool altArtikelNummerGesetzt = false;
            string altArtikelnummer = "";
            while (!Convert.ToBoolean(sqlBasis.EoF()))
            {
                // Zunächst alle SKU's / Artikelnummern ( in variantenartikel2skus verwendet ) laden
                string sku = Convert.ToString(sqlBasis.GetField("ART_Artikelnummer"));
                Varianten.Add(sku);

                // A variant counts as deleted when exactly one of option and flag is true: option
                // off and flag set, or option on and flag clear.
                bool Loeschkennzeichen = loeschUmkehren ^ Convert.ToBoolean(SelectlineGetField(ref sqlBasis, "ART", Option.GetOption("SelectlineLoeschkennzeichenArtikel")));
                // The representative is the first variant in number order that is not deleted.
                if (!altArtikelNummerGesetzt && !Loeschkennzeichen)
                {
                    altArtikelnummer = sku;
                    altArtikelNummerGesetzt = true;
                }
                // This branch runs when the loop reaches the current article, so only variants
                // sorted at or before it count for the representative: if it and every earlier
                // variant are deleted, altArtikelnummer is still '' at that point.
                if (strArtikelnummer == sku)
                {
                    // Varianten anhand der SKU ( wie im Parameter übergeben )
                    sql.AddSelect("ARTVARI", new string[] { "Artikelnummer", "Typ", "IdMerkmal", "IdAuspraegung" });
                    sql.AddSelect("MERKMALD", new string[] { "Bezeichnung" });
                    sql.AddJoin("MERKMALD", "MERKMALD.Id=ARTVARI.IdAuspraegung");
                    sql.AddWhere(string.Format("ARTVARI.Artikelnummer='{0}'", SqlString(strArtikelnummer)));
                    sql.AddOrder("ARTVARI.IdMerkmal");
                    sql.AddOrder("ARTVARI.IdAuspraegung");

                    strSql = sql.GetSql();
                    sqlVarianten = oXFakt.CreateQuery("");
                    sqlVarianten.SetSqlText(strSql);
                    sqlVarianten.OpenSql();
                    string strVariante = "";
                    while (!Convert.ToBoolean(sqlVarianten.EoF()))
                    {
                        // Characteristic values are joined with ', ' in IdMerkmal order, e.g.
                        // 'Rot, XL'.
                        if (strVariante != "") strVariante += ", ";
                        strVariante += Convert.ToString(sqlVarianten.GetField("MERKMALD_Bezeichnung"));
                        sqlVarianten.Next();
                    }
                    sqlVarianten.CloseSql();

                    #region Variante ( länderneutral )
                    // One Merkmal node for the client language and one per configured language,
                    // all with the same text, since no translation is read here.
                    variante = varArtikel.AddDaten(new WelviTix.Daten.Daten("Merkmal", strVariante));
                    variante.AddAttribut("Sprache", strSpracheMandant);
                    #endregion
                    #region Variante ( länderspezifisch )
                    string strSprache;
                    string strKuerzelSprache;
                    foreach (DictionaryEntry arrSprache in arrSprachen)
                    {
                        strSprache = arrSprache.Value.ToString();
                        strKuerzelSprache = arrSprache.Key.ToString();

                        variante = varArtikel.AddDaten(new WelviTix.Daten.Daten("Merkmal", strVariante));
                        variante.AddAttribut("Sprache", strKuerzelSprache);
                    }

                    #endregion

                    // Example: variants 100-1 (deleted), 100-2 and 100-3. 100-2 is the
                    // representative, so 100-2 gets Variante '' and 100-3 gets '100-2'.
                    if (altArtikelnummer == sku)
                        varArtikel.AddAttribut("Variante", ""); // Nummer von Zb. Variante 1 durch Leer ersetzen, 
                    else
                        varArtikel.AddAttribut("Variante", altArtikelnummer); // alle anderen Farben des Basisartikels ( Variantenartikel ) durch erste ersetzen
                }

                sqlBasis.Next();
            }

            // A JSON object with one array of all variant numbers found, deleted ones and the
            // article itself included, e.g. {"Variantengruppe":["100-1","100-2","100-3"]}.
            using (Jayrock.Json.JsonWriter jsonWriter = new Jayrock.Json.JsonTextWriter())
            {
                Jayrock.Json.JsonObject json = new Jayrock.Json.JsonObject();
                json.Put("Variantengruppe", Varianten);
                json.Export(jsonWriter);
                varArtikel.AddDaten(new WelviTix.Daten.Daten("Variantengruppe", jsonWriter.ToString()));
            }
        }

        /// <summary>
        /// Holt Zubehör
        /// </summary>
        /// <param name="varArtikel"></param>
        private void GetArtikelZubehoer(ref WelviTix.Daten.Daten varArtikel)
        {
            // Accessories kept as ARTALTER rows with Id 'ZH' for this article; each
            // AlternativArtikel becomes a Zubehoer child. The shop-active filter applies to the
            // article itself, not to its accessories.
            Sql sql = new Sql();
            string strSql = "";

            OleQuery sqlZubehoer;

            string strArtikelnummer = varArtikel.GetAttribut("Nummer");
            
            sql.AddSelect("ART", new string[] { "Artikelnummer", "ShopAktiv" });
            sql.AddSelect("ARTALTER", new string[] { "Id", "AlternativArtikel" });
            sql.AddJoin("ARTALTER", "ARTALTER.Artikelnummer=ART.Artikelnummer");
            if (Convert.ToBoolean(Option.GetOption("SelectlineDatenfilterArtikelShopaktiv", "true")))
                sql.AddWhere("ART." + this.strWhereShopAktiv);
            sql.AddWhere(string.Format("ART.Artikelnummer='{0}'", SqlString(strArtikelnummer)));
            sql.AddWhere("ARTALTER.Id='ZH'");
            sql.AddOrder("ART.Artikelnummer");
            sql.AddOrder("ARTALTER.AlternativArtikel");

            strSql = sql.GetSql();
            sqlZubehoer = oXFakt.CreateQuery("");
            sqlZubehoer.SetSqlText(strSql);
            sqlZubehoer.OpenSql();
            if (Convert.ToInt32(sqlZubehoer.RecordCount()) == 0)
            {
                sqlZubehoer.CloseSql();
                return;
            }
            sqlZubehoer.First();
            while (!Convert.ToBoolean(sqlZubehoer.EoF()))
            {
                varArtikel.AddDaten(new WelviTix.Daten.Daten("Zubehoer", SelectlineGetField(ref sqlZubehoer, "ARTALTER", "AlternativArtikel")));
                sqlZubehoer.Next();
            }
            sqlZubehoer.CloseSql();
        }


        /// <summary>
        /// Holt Zubehör
        /// </summary>
        /// <param name="varArtikel"></param>
        private void GetArtikelZubehoer_10(ref WelviTix.Daten.Daten varArtikel)
        {
            // Accessories from the ZUBEHOER table, ordered by Pos, are added to the Gruppe
            // attribute instead of as nodes. Spaces are removed from Gruppe, it is split at commas
            // and the accessory numbers are appended, so Gruppe 'A, B' with accessories X and Y
            // becomes 'A,B,X,Y'. Errors only log, without setting Fehler.
            Sql sql = new Sql();
            string strSql = "";

            OleQuery sqlZubehoer = null;

            ArrayList arrGruppen = new ArrayList();
            ArrayList arrZubehoer = new ArrayList();

            string strGruppe;
            string strArtikelnummer = varArtikel.GetAttribut("Nummer");

            sql.AddSelect("ZUBEHOER", new string[] { "ArtArtikelnummer", "Pos" });
            sql.AddSelect("ART", new string[] { "ShopAktiv" });

            // The join and the shop filter refer to the main article (ZUBEHOER.Artikelnummer);
            // ArtArtikelnummer holds the accessory.
            sql.AddJoin("ART", "ART.Artikelnummer=ZUBEHOER.Artikelnummer");
            if (Convert.ToBoolean(Option.GetOption("SelectlineDatenfilterArtikelShopaktiv", "true")))
                sql.AddWhere("ART." + this.strWhereShopAktiv);
            sql.AddWhere(string.Format("ZUBEHOER.Artikelnummer='{0}'", SqlString(strArtikelnummer)));
            sql.AddOrder("ZUBEHOER.Pos");

            strSql = sql.GetSql();
            try
            {
                sqlZubehoer = oXFakt.CreateQuery("");
                sqlZubehoer.SetSqlText(strSql);
                sqlZubehoer.OpenSql();
                if (Convert.ToInt32(sqlZubehoer.RecordCount()) == 0)
                {
                    sqlZubehoer.CloseSql();
                    return;
                }
                sqlZubehoer.First();
                while (!Convert.ToBoolean(sqlZubehoer.EoF()))
                {
                    arrZubehoer.Add(SelectlineGetField(ref sqlZubehoer, "ZUBEHOER", "ArtArtikelnummer"));
                    sqlZubehoer.Next();
                }
                sqlZubehoer.CloseSql();
                strGruppe = varArtikel.GetAttribut("Gruppe");
                strGruppe = strGruppe.Replace(" ", "");
                // An empty Gruppe string splits into one empty entry, so the result then starts
                // with a comma, e.g. ',X,Y'.
                arrGruppen.AddRange(strGruppe.Split(',')); 
                arrGruppen.AddRange(arrZubehoer); // union ZUBEHOER + Shopgruppe
                varArtikel.AddAttribut("Gruppe", Funktionen.Implode(",", arrGruppen));

            }
            catch (Exception ex)
            {
                log.WarnFormat("SQL Abfrage fehlerhaft: {0} ({1})", strSql, ex.Message);
                if (sqlZubehoer != null) sqlZubehoer.CloseSql();
            }
        }


        /// <summary>
        /// Artikel Preisverweis
        /// </summary>
        /// <param name="varArtikel">Artikel-Daten</param>
        private void GetArtikelPreisverweis(ref WelviTix.Daten.Daten varArtikel)
        {
            // When the article takes its price from another article, that article's Preiseinheit
            // replaces the value in the existing Preiseinheit node. A missing reference article
            // leaves the value unchanged.
            Sql sql = new Sql();
            string strSql = "";
            OleQuery sqlPreisverweis;

            string strPreisverweis = varArtikel.GetWert("Preisverweis");
            if (strPreisverweis == "") return;

            sql.AddSelect("ART", new string[] { "Artikelnummer", "Preiseinheit" });
            sql.AddWhere(string.Format("ART.Artikelnummer='{0}'", SqlString(strPreisverweis)));

            strSql = sql.GetSql();
            sqlPreisverweis = oXFakt.CreateQuery("");
            sqlPreisverweis.SetSqlText(strSql);
            sqlPreisverweis.OpenSql();
            if (Convert.ToInt32(sqlPreisverweis.RecordCount()) == 0)
            {
                sqlPreisverweis.CloseSql();
                return;
            }

            // GetDaten('Preiseinheit') exists because GetArtikel adds that node before calling
            // this method.
            varArtikel.GetDaten("Preiseinheit").Wert = sqlPreisverweis.GetField("ART_Preiseinheit");
            sqlPreisverweis.CloseSql();
        }

        /// <summary>
        /// Holt die Artikelsteuer
        /// </summary>
        /// <param name="varArtikel"></param>
        private void GetArtikelSteuer(ref WelviTix.Daten.Daten varArtikel)
        {
            // Finds the current sales tax rate. The tax code of the article (or of its price
            // reference) is joined to its USDETAIL rates, newest GueltigAb first, and the first
            // rate already valid today becomes the Steuer node. A rate that starts later is
            // skipped for the next older one. Without a valid rate no Steuer node is added.
            Sql sql = new Sql();
            string strSql = "";
            OleQuery sqlSteuer;

            DateTime dtmHeute = DateTime.Now.Date;
            DateTime dtmGueltigAb;

            string strArtikelnummer = varArtikel.GetAttribut("Nummer");
            if (varArtikel.GetWert("Preisverweis") != "") strArtikelnummer = varArtikel.GetWert("Preisverweis");

            sql.AddSelect("ART", new string[] { "Artikelnummer", "SSVerkauf" });
            sql.AddSelect("USDETAIL", new string[] { "Steuer", "GueltigAb" });
            sql.AddJoin("USDETAIL", "USDETAIL.Steuercode=ART.SSVerkauf");
            sql.AddWhere(string.Format("ART.Artikelnummer='{0}'", SqlString(strArtikelnummer)));
            sql.AddOrder("USDETAIL.GueltigAb desc");
            strSql = sql.GetSql();
            sqlSteuer = oXFakt.CreateQuery("");
            sqlSteuer.SetSqlText(strSql);
            sqlSteuer.OpenSql();
            if (Convert.ToInt32(sqlSteuer.RecordCount()) == 0)
            {
                sqlSteuer.CloseSql();
                return;
            }

            sqlSteuer.First();
            while (!Convert.ToBoolean(sqlSteuer.EoF()))
            {
                double dblSteuer = Convert.ToDouble(sqlSteuer.GetField("USDETAIL_Steuer"));
                try
                {
                    dtmGueltigAb = Convert.ToDateTime(sqlSteuer.GetField("USDETAIL_GueltigAb"));
                }
                catch
                {
                    // A missing or unreadable start date counts as valid from the beginning, so
                    // such a rate is taken as soon as the loop reaches it.
                    dtmGueltigAb = DateTime.MinValue;
                }
                if (dtmHeute >= dtmGueltigAb)
                {
                    varArtikel.AddDaten(new WelviTix.Daten.Daten("Steuer", dblSteuer));
                    break;
                }
                sqlSteuer.Next();
            }
            sqlSteuer.CloseSql();
        }

        /// <summary>
        /// Holt die Preise zu einem Artikel
        /// </summary>
        /// <param name="varArtikel"></param>
        private void GetArtikelPreise(ref WelviTix.Daten.Daten varArtikel)
        {
            // Builds the Preis nodes of an article: first a list price 'L'. When a calculation
            // scheme is set and its price type is not manual (-1), one computed price follows per
            // price group the scheme has a value for. Then comes one node per valid base-quantity
            // ARPREIS row, by Preistyp 'A' (article sales price), 'K' (customer price) or 'G'
            // (price group). Each node gets scale prices and quantity discounts.
            Sql sql = new Sql();
            string strSql = "";
            OleQuery sqlPreise;

            SortedList arrPreisgruppen = new SortedList();
            SortedList arrWerte = new SortedList();
            WelviTix.Daten.Daten preis = null;
            DateTime dtmToday = DateTime.Now.Date;

            string strArtikelnummer = varArtikel.GetAttribut("Nummer");
            if (varArtikel.GetWert("Preisverweis") != "") strArtikelnummer = varArtikel.GetWert("Preisverweis");
            // Reads the Steuer node from GetArtikelSteuer, so this method must run after it.
            double steuer = Convert.ToDouble(varArtikel.GetWert("Steuer"));

            sql.AddSelect("ART", new string[] { "Artikelnummer", "Mengenstaffel" });
            sql.AddSelect("ARKALK", new string[] { "AutoKalk", "Kalkschema", "ESPreis", "LetzterEK", "MittlererEK", "KleinsterEK", "GroessterEK", "AufschlagES", "AufschlagESAbs", "AufschlagKP", "AufschlagKPAbs", "AutoLPreis", "Listenpreis", "AutoPreisTyp", "RundungTyp" });
            sql.AddSelect("KALKULAT", new string[] { "AufESRel", "AufESAbs", "AufKPRel", "AufKPAbs", "RundungsTyp", "AutoLP", "PreisTyp", "KWert1", "KWert2", "KWert3", "KWert4", "KWert5", "KWert6", "KWert7", "KWert8", "KWert9" });
            sql.AddSelect("ARPREIS", new string[] { "Preistyp", "TypNummer", "Preis", "Kalkulationswert", "VonDatum", "BisDatum", "Steuertyp", "Mengenstaffel", "Menge", "Waehrung" });
            sql.AddJoin("ARKALK", "ART.Artikelnummer=ARKALK.Artikelnummer");
            sql.AddJoin("ARPREIS", "ART.Artikelnummer=ARPREIS.Artikelnummer");
            sql.AddJoin("KALKULAT", "ARKALK.Kalkschema=KALKULAT.Nummer");
            sql.AddWhere(string.Format("ART.Artikelnummer='{0}'", SqlString(strArtikelnummer)));
            // Only rows without a quantity break; the rows with Menge > 0 are the scale prices
            // read by GetStaffelPreise.
            sql.AddWhere("(ARPREIS.Menge=0 or ARPREIS.Menge is null)");
            sql.AddOrder("ARPREIS.VonDatum desc");
            // SL_fnKalkpreis is evaluated by SQL for each row with the current date, the client
            // currency and rundungFaktor. Its result is read as ART_Kalkpreis and becomes KP
            // below.
            sql.AddFunktion("ART", string.Format("dbo.SL_fnKalkpreis(ART.Artikelnummer, getdate(), '{0}', {1}) as ART_Kalkpreis", SqlString(this.strMandantWaehrung), this.rundungFaktor));
            if (WherePreis != "")
                sql.AddWhere(WherePreis);

            strSql = sql.GetSql();
            sqlPreise = oXFakt.CreateQuery("");
            sqlPreise.SetSqlText(strSql);
            sqlPreise.OpenSql();
            // No row at all means no price nodes for this article, not even the list price.
            if (Convert.ToInt32(sqlPreise.RecordCount()) == 0)
            {
                sqlPreise.CloseSql();
                return;
            }
            #region Kalkulation
            string strKalkschema = Convert.ToString(sqlPreise.GetField("ARKALK_Kalkschema"));

            // AutoKalk selects the purchase price the markups start from: M average, L lowest, G
            // highest, Z last EK; any other value keeps ESPreis.
            string strAutoKalk = Convert.ToString(sqlPreise.GetField("ARKALK_AutoKalk"));
            double dblESPreis = Convert.ToDouble(sqlPreise.GetField("ARKALK_ESPreis"));
            double dblMittlererEK = Convert.ToDouble(sqlPreise.GetField("ARKALK_MittlererEK"));
            double dblKleinsterEK = Convert.ToDouble(sqlPreise.GetField("ARKALK_KleinsterEK"));
            double dblGroessterEK = Convert.ToDouble(sqlPreise.GetField("ARKALK_GroessterEK"));
            double dblLetzterEK = Convert.ToDouble(sqlPreise.GetField("ARKALK_LetzterEK"));
            arrWerte["EP"] = dblESPreis;
            if (strAutoKalk == "M") arrWerte["EP"] = dblMittlererEK;
            if (strAutoKalk == "L") arrWerte["EP"] = dblKleinsterEK;
            if (strAutoKalk == "G") arrWerte["EP"] = dblGroessterEK;
            if (strAutoKalk == "Z") arrWerte["EP"] = dblLetzterEK;

            // Without a scheme the markups come from the article's own ARKALK columns; with a
            // scheme they come from the KALKULAT row of that scheme.
            if (strKalkschema == "")
            {
                arrWerte["EPRel"] = Convert.ToDouble(sqlPreise.GetField("ARKALK_AufschlagES"));
                arrWerte["EPAbs"] = Convert.ToDouble(sqlPreise.GetField("ARKALK_AufschlagESAbs"));
                arrWerte["KPRel"] = Convert.ToDouble(sqlPreise.GetField("ARKALK_AufschlagKP"));
                arrWerte["KPAbs"] = Convert.ToDouble(sqlPreise.GetField("ARKALK_AufschlagKPAbs"));
                arrWerte["AutoListenPreis"] = Convert.ToString(sqlPreise.GetField("ARKALK_AutoLPreis"));
                arrWerte["PreisTyp"] = Convert.ToInt32(sqlPreise.GetField("ARKALK_AutoPreisTyp"));
                arrWerte["Rundung"] = Convert.ToInt32(sqlPreise.GetField("ARKALK_RundungTyp"));

            }
            else
            {
                arrWerte["EPRel"] = Convert.ToDouble(sqlPreise.GetField("KALKULAT_AufESRel"));
                arrWerte["EPAbs"] = Convert.ToDouble(sqlPreise.GetField("KALKULAT_AufESAbs"));
                arrWerte["KPRel"] = Convert.ToDouble(sqlPreise.GetField("KALKULAT_AufKPRel"));
                arrWerte["KPAbs"] = Convert.ToDouble(sqlPreise.GetField("KALKULAT_AufKPAbs"));
                arrWerte["AutoListenPreis"] = Convert.ToString(sqlPreise.GetField("KALKULAT_AutoLP"));
                arrWerte["PreisTyp"] = Convert.ToInt32(sqlPreise.GetField("KALKULAT_PreisTyp"));
                arrWerte["Rundung"] = Convert.ToInt32(sqlPreise.GetField("KALKULAT_RundungsTyp"));
            }

            // Worked example: EP 10, EPRel 20 and EPAbs 1 give KP = 10·120/100 + 1 = 13; KPRel 50
            // and KPAbs 0.5 then give LPBerechnet = 13·150/100 + 0.5 = 20.
            double dblKalkulatorischerWert = Convert.ToDouble(arrWerte["EP"]) * (100 + Convert.ToDouble(arrWerte["EPRel"])) / 100;
            arrWerte["KP"] = dblKalkulatorischerWert + Convert.ToDouble(arrWerte["EPAbs"]);
            dblKalkulatorischerWert = Convert.ToDouble(arrWerte["KP"]) * (100 + Convert.ToDouble(arrWerte["KPRel"])) / 100;
            arrWerte["LPBerechnet"] = dblKalkulatorischerWert + Convert.ToDouble(arrWerte["KPAbs"]);

            // AutoListenPreis 'A' takes the computed list price; anything else takes the stored
            // Listenpreis.
            if (Convert.ToString(arrWerte["AutoListenPreis"]) == "A")
                arrWerte["LP"] = arrWerte["LPBerechnet"];
            else
                arrWerte["LP"] = Convert.ToDouble(sqlPreise.GetField("ARKALK_Listenpreis"));
            #endregion
            
            // Stored on the article so that GetStaffelPreise can see whether group prices are
            // calculated (Kalktyp other than -1) and skip their scales.
            varArtikel.AddAttribut("Kalkschema", strKalkschema);
            varArtikel.AddAttribut("Kalktyp", arrWerte["PreisTyp"]);
            varArtikel.AddAttribut("Rundung", arrWerte["Rundung"]);

            sql = new Sql();
            // Price groups come from GRUPPEN rows with Id 'PG'; a group counts as gross when its
            // Zusatz is 'BRUTTO'.
            sql.AddSelect("GRUPPEN", new string[] { "Nummer", "Zusatz", "Bezeichnung" });
            sql.AddWhere("GRUPPEN.Id='PG'");
            strSql = sql.GetSql();
            OleQuery sqlGruppen = oXFakt.CreateQuery("");
            try
            {
                sqlGruppen.SetSqlText(strSql);
                sqlGruppen.OpenSql();
            }
            catch
            {
                // A failure here shows a modal message box, which blocks until confirmed, and
                // returns before any price node is added.
                MessageBox.Show("Preisgruppen konnten nicht ermittelt werden.", string.Format("Artikel '{0}'",strArtikelnummer), MessageBoxButtons.OK, MessageBoxIcon.Error);
                sqlPreise.CloseSql();
                return;
            }
            while (!Convert.ToBoolean(sqlGruppen.EoF()))
            {
                string strGruppenummer = Convert.ToString(sqlGruppen.GetField("GRUPPEN_Nummer"));
                string strZusatz = Convert.ToString(sqlGruppen.GetField("GRUPPEN_Zusatz"));
                string strBezeichnung = Convert.ToString(sqlGruppen.GetField("GRUPPEN_Bezeichnung"));
                // Group number to gross flag; a repeated group number makes Add throw.
                arrPreisgruppen.Add(strGruppenummer, strZusatz == "BRUTTO");
                sqlGruppen.Next();
            }
            sqlGruppen.CloseSql();

            // For the price nodes below, LP and KP are taken from the ERP's Listenpreis and from
            // SL_fnKalkpreis, which is evaluated with the client currency and rundungFaktor.
            arrWerte["LP"] = oXFakt.Listenpreis(strArtikelnummer);
            // KP is taken from the SQL function in the first row; every row carries the same
            // value, since the function's inputs depend only on the article.
            arrWerte["KP"] = Convert.ToDouble(sqlPreise.GetField("ART_Kalkpreis"));

            // Listenpreis
            preis = varArtikel.AddDaten(new WelviTix.Daten.Daten("Preis"));
            // List price node 'L': valid from today, open-ended, in client currency, with the
            // quantity discounts of the article's scale.
            preis.AddAttribut("Kennung", "L");
            preis.AddAttribut("Nummer", "");
            preis.AddDaten(new WelviTix.Daten.Daten("Wert", arrWerte["LP"]));
            preis.AddDaten(new WelviTix.Daten.Daten("VonDatum", dtmToday));
            preis.AddDaten(new WelviTix.Daten.Daten("BisDatum", ""));
            preis.AddDaten(new WelviTix.Daten.Daten("Waehrung", this.strMandantWaehrung));
            GetRabatt(ref varArtikel, ref preis);

            string strPreistyp;
            string strPreisnummer;
            string strMengenstaffel;
            double dblKalkPreis;
            double dblKalkulationsWert;
            bool blnBrutto;
            DateTime dtmVonDatum;
            DateTime dtmBisDatum;
            string strWaehrung;
            string strVonDatum;
            string strBisDatum;

            // The computed group prices are added once, on the first row, whatever that row holds.
            bool AutoPreisUebergeben = false;
            sqlPreise.First();
            while (!Convert.ToBoolean(sqlPreise.EoF()))
            {
                #region Preise aus Selectline automatisch berechnen
                // Wenn die Preisgruppen mit der Selectline übereinstimmen, dann kann der Preis aus der Selectline automatisch berechnet werden
                if (Convert.ToInt32(arrWerte["PreisTyp"]) != -1 && !AutoPreisUebergeben && strKalkschema != "")
                {
                    AutoPreisUebergeben = true;
                    // For each group the scheme's value column KALKULAT_KWert<n> is read, e.g.
                    // group '3' reads KALKULAT_KWert3. A group without such a column makes
                    // GetField throw and is skipped.
                    for (int j = 0; j < arrPreisgruppen.Count; j++)
                    {
                        string key = Convert.ToString(arrPreisgruppen.GetKey(j));
                        bool brutto = Convert.ToBoolean(arrPreisgruppen[key]);
                        try
                        {
                            dblKalkulationsWert = Convert.ToDouble(sqlPreise.GetField("KALKULAT_KWert" + key));
                        }
                        catch
                        {
                            // Preisgruppe ist nicht in der Kalkulation vorhanden
                            continue;
                        }
                        // Calculated with the scheme's price type, KP, LP and the group's value,
                        // rounded per Rundung. Example for type 2: KP 13 and value 40 give
                        // 13·140/100 = 18.2.
                        dblKalkPreis = GetPreis(Convert.ToInt32(arrWerte["PreisTyp"]), Convert.ToDouble(arrWerte["KP"]), Convert.ToDouble(arrWerte["LP"]), dblKalkulationsWert, brutto, steuer, Convert.ToInt32(arrWerte["Rundung"]),ref varArtikel);

                        preis = varArtikel.AddDaten(new WelviTix.Daten.Daten("Preis"));
                        preis.AddAttribut("Kennung", "G" + key);
                        preis.AddAttribut("Nummer", key);
                        preis.AddAttribut("Brutto", brutto);
                        preis.AddDaten(new WelviTix.Daten.Daten("Wert", dblKalkPreis));
                        preis.AddDaten(new WelviTix.Daten.Daten("VonDatum", dtmToday));
                        preis.AddDaten(new WelviTix.Daten.Daten("BisDatum", ""));
                        preis.AddDaten(new WelviTix.Daten.Daten("Waehrung", this.strMandantWaehrung));

                        // The group's scale key is taken from its ARPREIS rows with non-negative
                        // Kalkulationswert, oldest VonDatum first; only the Mengenstaffel of the
                        // first row is used.
                        sql.AddSelect("ARPREIS", new string[] { "Mengenstaffel", "VonDatum" });
                        sql.AddWhere(string.Format("ARPREIS.Artikelnummer='{0}'", SqlString(strArtikelnummer)));
                        sql.AddWhere(string.Format("ARPREIS.TypNummer='{0}'", SqlString(key)));
                        sql.AddWhere("ARPREIS.Kalkulationswert>=0");
                        sql.AddOrder("ARPREIS.VonDatum");
                        strSql = sql.GetSql();
                        OleQuery sqlPreisDatum = oXFakt.CreateQuery("");
                        sqlPreisDatum.SetSqlText(strSql);
                        sqlPreisDatum.OpenSql();
                        if (Convert.ToInt32(sqlPreisDatum.RecordCount()) > 0)
                        {
                            preis.AddDaten(new WelviTix.Daten.Daten("Mengenstaffel", sqlPreisDatum.GetField("ARPREIS_Mengenstaffel")));
                        }
                        sqlPreisDatum.CloseSql();

                        // For these nodes GetStaffelPreise returns at once, because the type is
                        // 'G' and the price type is not -1, so only discounts are added.
                        GetStaffelPreise(ref varArtikel, ref preis);
                        GetRabatt(ref varArtikel, ref preis);
                    }
                }
                #endregion
                #region Preisdaten
                strPreistyp = Convert.ToString(sqlPreise.GetField("ARPREIS_Preistyp"));
                strPreisnummer = Convert.ToString(sqlPreise.GetField("ARPREIS_TypNummer"));
                strMengenstaffel = Convert.ToString(sqlPreise.GetField("ARPREIS_Mengenstaffel"));
                dblKalkPreis = Convert.ToDouble(sqlPreise.GetField("ARPREIS_Preis"));
                dblKalkulationsWert = Convert.ToDouble(sqlPreise.GetField("ARPREIS_Kalkulationswert"));
                // Steuertyp 'B' marks a gross price; anything else is net.
                blnBrutto = Convert.ToString(sqlPreise.GetField("ARPREIS_Steuertyp")) == "B" ? true : false;
                strWaehrung = Convert.ToString(sqlPreise.GetField("ARPREIS_Waehrung"));
                strVonDatum = "";
                try
                {
                    dtmVonDatum = Convert.ToDateTime(sqlPreise.GetField("ARPREIS_VonDatum"));
                    strVonDatum = dtmVonDatum.ToString();
                }
                catch
                {
                    // An unreadable start date counts as today for the checks but is written out
                    // as ''.
                    dtmVonDatum = dtmToday;
                    strVonDatum = "";
                }

                strBisDatum = "";
                try
                {
                    // The end date is moved to the last second of its day, so a price ending today
                    // is still valid. The sentinel date tested below and unreadable values both
                    // mean no end.
                    dtmBisDatum = Convert.ToDateTime(sqlPreise.GetField("ARPREIS_BisDatum")).Date.AddDays(1).AddSeconds(-1);
                    strBisDatum = dtmBisDatum.ToString();
                    if (dtmBisDatum.Date.CompareTo(new DateTime(1899, 12, 30)) == 0)
                    {
                        dtmBisDatum = DateTime.MaxValue;
                        strBisDatum = "";
                    }
                }
                catch
                {
                    dtmBisDatum = DateTime.MaxValue;
                    strBisDatum = "";
                }
                #endregion
                // Rows that ended before today are skipped.
                if (dtmBisDatum < dtmToday)
                {
                    sqlPreise.Next(); // Löschdatum
                    continue;
                }

                switch (strPreistyp)
                {
                    // 'A' takes the stored price as a manual value (-1, no rounding). Its gross
                    // flag comes from price group 'A'; a missing entry counts as net, because the
                    // SortedList indexer returns null and Convert.ToBoolean(null) is false.
                    case "A": // VK-Preis Artikel
                        dblKalkPreis = GetPreis(-1, Convert.ToDouble(arrWerte["KP"]), Convert.ToDouble(arrWerte["LP"]), dblKalkPreis, Convert.ToBoolean(arrPreisgruppen["A"]), steuer, 0 ,ref varArtikel);
                        preis = varArtikel.AddDaten(new WelviTix.Daten.Daten("Preis"));
                        preis.AddAttribut("Kennung", "A");
                        preis.AddAttribut("Nummer", "");
                        preis.AddAttribut("Brutto", Convert.ToBoolean(arrPreisgruppen["A"]));
                        preis.AddDaten(new WelviTix.Daten.Daten("Wert", dblKalkPreis));
                        preis.AddDaten(new WelviTix.Daten.Daten("VonDatum", strVonDatum));
                        preis.AddDaten(new WelviTix.Daten.Daten("BisDatum", strBisDatum));
                        preis.AddDaten(new WelviTix.Daten.Daten("Waehrung", strWaehrung));
                        preis.AddDaten(new WelviTix.Daten.Daten("Mengenstaffel", strMengenstaffel));
                        GetStaffelPreise(ref varArtikel, ref preis);
                        GetRabatt(ref varArtikel, ref preis);
                        break;
                    // 'K' is a customer-specific price identified by TypNummer; its gross flag
                    // comes from the row's Steuertyp.
                    case "K": // Kundenpreis
                        dblKalkPreis = GetPreis(-1, Convert.ToDouble(arrWerte["KP"]), Convert.ToDouble(arrWerte["LP"]), dblKalkPreis, blnBrutto, steuer, 0 ,ref varArtikel);
                        preis = varArtikel.AddDaten(new WelviTix.Daten.Daten("Preis"));
                        preis.AddAttribut("Kennung", "K");
                        preis.AddAttribut("Nummer", strPreisnummer);
                        preis.AddAttribut("Brutto", blnBrutto);
                        preis.AddDaten(new WelviTix.Daten.Daten("Wert", dblKalkPreis));
                        preis.AddDaten(new WelviTix.Daten.Daten("VonDatum", strVonDatum));
                        preis.AddDaten(new WelviTix.Daten.Daten("BisDatum", strBisDatum));
                        preis.AddDaten(new WelviTix.Daten.Daten("Waehrung", strWaehrung));
                        preis.AddDaten(new WelviTix.Daten.Daten("Mengenstaffel", strMengenstaffel));
                        GetStaffelPreise(ref varArtikel, ref preis);
                        GetRabatt(ref varArtikel, ref preis);
                        break;
                    case "G": // Preisgruppe
                        // A group price in another currency is always taken as stored (-1),
                        // without rounding; rows without a group number are skipped.
                        if (this.strMandantWaehrung != strWaehrung)
                        {
                            // Preis in Fremdwährung wird manuell übernommen
                            if (strPreisnummer == "") break;

                            dblKalkPreis = GetPreis(-1, Convert.ToDouble(arrWerte["KP"]), Convert.ToDouble(arrWerte["LP"]), dblKalkPreis, Convert.ToBoolean(arrPreisgruppen[strPreisnummer]), steuer, 0, ref varArtikel);
                            preis = varArtikel.AddDaten(new WelviTix.Daten.Daten("Preis"));
                            preis.AddAttribut("Kennung", "G" + strPreisnummer);
                            preis.AddAttribut("Nummer", strPreisnummer);
                            preis.AddAttribut("Brutto", Convert.ToBoolean(arrPreisgruppen[strPreisnummer]));
                            preis.AddDaten(new WelviTix.Daten.Daten("Wert", dblKalkPreis));
                            preis.AddDaten(new WelviTix.Daten.Daten("VonDatum", strVonDatum));
                            preis.AddDaten(new WelviTix.Daten.Daten("BisDatum", ""));
                            preis.AddDaten(new WelviTix.Daten.Daten("Waehrung", strWaehrung));
                            preis.AddDaten(new WelviTix.Daten.Daten("Mengenstaffel", strMengenstaffel));
                            GetStaffelPreise(ref varArtikel, ref preis);
                            GetRabatt(ref varArtikel, ref preis);
                            break;
                        }


                            // Manual calculation: the stored price is passed on for each numbered
                            // group.
                            if (Convert.ToInt32(arrWerte["PreisTyp"]) == -1) {
                                // manueller Preis besteht weiterhin
                                if (strPreisnummer != "")
                                {
                                dblKalkPreis = GetPreis(Convert.ToInt32(arrWerte["PreisTyp"]), Convert.ToDouble(arrWerte["KP"]), Convert.ToDouble(arrWerte["LP"]), dblKalkPreis, Convert.ToBoolean(arrPreisgruppen[strPreisnummer]), steuer, 0, ref varArtikel);
                                    preis = varArtikel.AddDaten(new WelviTix.Daten.Daten("Preis"));
                                    preis.AddAttribut("Kennung", "G" + strPreisnummer);
                                    preis.AddAttribut("Nummer", strPreisnummer);
                                    preis.AddAttribut("Brutto", Convert.ToBoolean(arrPreisgruppen[strPreisnummer]));
                                    preis.AddDaten(new WelviTix.Daten.Daten("Wert", dblKalkPreis));
                                    preis.AddDaten(new WelviTix.Daten.Daten("VonDatum", strVonDatum));
                                    preis.AddDaten(new WelviTix.Daten.Daten("BisDatum", ""));
                                    preis.AddDaten(new WelviTix.Daten.Daten("Waehrung", strWaehrung));
                                    preis.AddDaten(new WelviTix.Daten.Daten("Mengenstaffel", strMengenstaffel));
                                    GetStaffelPreise(ref varArtikel, ref preis);
                                    GetRabatt(ref varArtikel, ref preis);
                                }
                            }
                            else if (strKalkschema == "" && strPreisnummer != "" && strPreisnummer != "") {
                                // Without a scheme but with an automatic price type, the price is
                                // recomputed from the row's Kalkulationswert with the article's
                                // markups and rounding. With a scheme and an automatic type
                                // nothing is added here, since the group prices came from the
                                // block at the top of the loop.
                                dblKalkPreis = GetPreis(Convert.ToInt32(arrWerte["PreisTyp"]), Convert.ToDouble(arrWerte["KP"]), Convert.ToDouble(arrWerte["LP"]), dblKalkulationsWert, Convert.ToBoolean(arrPreisgruppen[strPreisnummer]), steuer, Convert.ToInt32(arrWerte["Rundung"]),ref varArtikel);
                                preis = varArtikel.AddDaten(new WelviTix.Daten.Daten("Preis"));
                                preis.AddAttribut("Kennung", "G" + strPreisnummer);
                                preis.AddAttribut("Nummer", strPreisnummer);
                                preis.AddAttribut("Brutto", Convert.ToBoolean(arrPreisgruppen[strPreisnummer]));
                                preis.AddDaten(new WelviTix.Daten.Daten("Wert", dblKalkPreis));
                                preis.AddDaten(new WelviTix.Daten.Daten("VonDatum", strVonDatum));
                                preis.AddDaten(new WelviTix.Daten.Daten("BisDatum", ""));
                                preis.AddDaten(new WelviTix.Daten.Daten("Waehrung", strWaehrung));
                                preis.AddDaten(new WelviTix.Daten.Daten("Mengenstaffel", strMengenstaffel));
                                GetStaffelPreise(ref varArtikel, ref preis);
                                GetRabatt(ref varArtikel, ref preis);
                            }

                        break;
                }
                // Next row; the nodes follow the VonDatum-descending order of the query.
                sqlPreise.Next();
            }
            sqlPreise.CloseSql();
        }

        /// <summary>
        /// Determines the calculated price by letting the ERP price a temporary line. It opens, or
        /// creates, a document of type BelegBelegtyp with a fixed number, adds an article line,
        /// reads KalkpreisEuro, then saves and deletes the document. On failure it logs the
        /// server's last error, sets Fehler and returns 0.
        /// </summary>
        private double GetKalkulationsPreis(string artikelnummer)
        {
            OleBeleg oBeleg = null;
            OlePos oPos = null;
            double dblPreis = 0;
            string strBelegtyp = Option.GetOption("BelegBelegtyp");
            string strBelegnummer = "elnorex-tmp";

            try
            {
                // EditBeleg throws when the temporary document does not exist; it is then created
                // with that number.
                try
                {
                    oBeleg = oXFakt.EditBeleg(strBelegtyp, strBelegnummer);
                }
                catch
                {
                    oBeleg = oXFakt.NeuerBelegAuto(strBelegtyp, strBelegnummer);
                }

                oPos = oBeleg.CreatePos("A");
                oPos.SetArtikel(artikelnummer);
                dblPreis = oPos.KalkpreisEuro;
                oBeleg.Save();
                // Deleted again after saving, so the temporary document does not remain.
                oXFakt.DeleteBeleg(strBelegtyp, strBelegnummer);
            }
            catch
            {
                log.ErrorFormat("ElnoRex Beleg kann nicht erzeugt werden! ({0})", oXFakt.LetzterFehler().Meldung);
                Fehler = true;
            }
            return dblPreis;
        }

        /// <summary>
        /// Adds the scale prices of one price node. It reads the ARPREIS rows of the same article
        /// (or price reference) with Preistyp from the first letter of Kennung, TypNummer from
        /// Nummer, the same VonDatum when the node has one, and Menge &gt; 0, in ascending order.
        /// Each row becomes a Staffel child with Menge and the price as converted by GetPreis.
        /// </summary>
        private void GetStaffelPreise(ref WelviTix.Daten.Daten varArtikel, ref WelviTix.Daten.Daten varPreis)
        {
            Sql sql = new Sql();
            string strSql = "";
            SortedList arrPreisgruppen = new SortedList();
            OleQuery sqlPreis;

            WelviTix.Daten.Daten staffel = null;

            string strArtikelnummer = varArtikel.GetAttribut("Nummer");
            if (varArtikel.GetWert("Preisverweis") != "") strArtikelnummer = varArtikel.GetWert("Preisverweis");
            double steuer = Convert.ToDouble(varArtikel.GetWert("Steuer"));
            string strKalkschema = varArtikel.GetAttribut("Kalkschema");
            int kalktyp = Convert.ToInt32(varArtikel.GetAttribut("Kalktyp"));
            bool blnBrutto = Convert.ToBoolean(varPreis.GetAttribut("Brutto"));
            // Kennung 'G3' gives Preistyp 'G', and Nummer gives the group '3'.
            string strPreistyp = varPreis.GetAttribut("Kennung").Substring(0, 1);
            string strPreisnummer = varPreis.GetAttribut("Nummer");
            string strVonDatum = varPreis.GetWert("VonDatum");

            // Scales of calculated group prices are not read.
            if (strPreistyp == "G" && kalktyp != -1) return;
            
            sql.AddSelect("ARPREIS", new string[] { "Artikelnummer", "Menge", "Preis" });
            sql.AddWhere(string.Format("ARPREIS.Artikelnummer='{0}'", SqlString(strArtikelnummer)));
            sql.AddWhere(string.Format("ARPREIS.Preistyp='{0}'", SqlString(strPreistyp)));
            sql.AddWhere(string.Format("ARPREIS.TypNummer='{0}'", SqlString(strPreisnummer)));

            // The node's VonDatum text is parsed back and formatted by DateToString, so only rows
            // starting at that exact moment match; an empty VonDatum matches every start date.
            if (strVonDatum != string.Empty)
            {
                sql.AddWhere(string.Format("ARPREIS.VonDatum='{0}'", DateToString(Convert.ToDateTime(strVonDatum))));
            }
            sql.AddWhere("ARPREIS.Menge>0");
            sql.AddOrder("ARPREIS.Menge asc");
            if (WherePreis != "")
                sql.AddWhere(WherePreis);

            strSql = sql.GetSql();
            sqlPreis = oXFakt.CreateQuery("");
            sqlPreis.SetSqlText(strSql);
            sqlPreis.OpenSql();
            if (Convert.ToInt32(sqlPreis.RecordCount()) == 0)
            {
                sqlPreis.CloseSql();
                return;
            }

            sqlPreis.First();
            while (!Convert.ToBoolean(sqlPreis.EoF()))
            {
                double dblMenge = Convert.ToDouble(sqlPreis.GetField("ARPREIS_Menge"));
                double dblPreis = Convert.ToDouble(sqlPreis.GetField("ARPREIS_Preis"));

               // Manual mode without rounding: a gross scale price is turned into net, e.g. 119 at
               // 19 % tax gives 100.
               dblPreis = GetPreis(-1, 0, 0, dblPreis, blnBrutto , steuer, 0, ref varArtikel);
                
               staffel = varPreis.AddDaten(new WelviTix.Daten.Daten("Staffel"));
                staffel.AddDaten(new WelviTix.Daten.Daten("Menge", dblMenge));
                staffel.AddDaten(new WelviTix.Daten.Daten("Wert", dblPreis));
                sqlPreis.Next();
            }
            sqlPreis.CloseSql();
        }

        private void GetRabatt(ref WelviTix.Daten.Daten varArtikel, ref WelviTix.Daten.Daten varPreis) 
        {
            Sql sql = new Sql();
            string strSql = "";
            SortedList arrPreisgruppen = new SortedList();
            OleQuery sqlRabatt;
            WelviTix.Daten.Daten rabatt = null;

            string mkey = "";
            if (Convert.ToInt32(varArtikel.GetAttribut("Rabattfaehig")) == 0) return;

            string mkeyArtikel = varArtikel.GetWert("Mengenstaffel");
            string mKeyPreis = varPreis.GetWert("Mengenstaffel");
            if(string.IsNullOrEmpty(mKeyPreis))
            {
                mkey = mkeyArtikel;
            }
            else
            {
                mkey = mKeyPreis;
            }
            
            sql.AddSelect("MENGRABP", new string[] { "Mengenrabatt", "AbMenge", "Rabatt" });
            sql.AddWhere(string.Format("MENGRABP.Mengenrabatt='{0}'", SqlString(mkey)));
            sql.AddWhere("MENGRABP.AbMenge<>0");
            sql.AddWhere("MENGRABP.Rabatt<>0");
            sql.AddOrder("MENGRABP.AbMenge asc");
            strSql = sql.GetSql();
            sqlRabatt = oXFakt.CreateQuery("");
            sqlRabatt.SetSqlText(strSql);
            sqlRabatt.OpenSql();
            if (Convert.ToInt32(sqlRabatt.RecordCount()) == 0)
            {
                sqlRabatt.CloseSql();
                return;
            }
            sqlRabatt.First();
            while (!Convert.ToBoolean(sqlRabatt.EoF()))
            {
                double dblMenge = Convert.ToDouble(sqlRabatt.GetField("MENGRABP_AbMenge"));
                double dblRabatt = Convert.ToDouble(sqlRabatt.GetField("MENGRABP_Rabatt"));

                rabatt = varPreis.AddDaten(new WelviTix.Daten.Daten("Rabatt"));
                rabatt.AddDaten(new WelviTix.Daten.Daten("Menge", dblMenge));
                rabatt.AddDaten(new WelviTix.Daten.Daten("Rel", dblRabatt * -1));
                sqlRabatt.Next();
            }
            sqlRabatt.CloseSql();
        }

        /// <summary>
        /// Rabattstaffel anlegen
        /// </summary>
        /// <param name="FilterNummer">Name der Mengenrabattstaffel für den Filter</param>
        /// <returns></returns>
        private List<Rabatt> GetRabattstaffel(string FilterNummer) 
        {

            OleQuery sqlRabattgruppe = null;

            if (this.RabattstaffelListe == null)
            {
                this.RabattstaffelListe = new List<Rabatt>();

                Sql sqlRabgrup = new Sql();
                sqlRabgrup.AddSelect("MENGRABP", new string[] { "Mengenrabatt", "AbMenge", "Rabatt" });
                sqlRabgrup.AddWhere("MENGRABP.AbMenge<>0");
                sqlRabgrup.AddWhere("MENGRABP.Rabatt<>0");
                sqlRabgrup.AddOrder(new string[] { "MENGRABP.Mengenrabatt", "MENGRABP.AbMenge" });
                string strSql = sqlRabgrup.GetSql();
                #region Rabattabfrage aus Selectline starten
                try
                {
                    sqlRabattgruppe = oXFakt.CreateQuery("");
                    sqlRabattgruppe.SetSqlText(strSql);
                    sqlRabattgruppe.OpenSql();
                }
                catch
                {
                    log.WarnFormat("SQL Abfrage fehlerhaft: {0}", strSql);
                    Fehler = true;
                    return null;
                }
                #endregion
                #region Datenfelder
                sqlRabattgruppe.First();

                while (!Convert.ToBoolean(sqlRabattgruppe.EoF()))
                {
                    Rabatt rabstaffel = new Rabatt();
                    rabstaffel.Typ = RabattTyp.Rel;
                    rabstaffel.Nummer = Convert.ToString(SelectlineGetField(ref sqlRabattgruppe, "MENGRABP", "Mengenrabatt"));
                    rabstaffel.Menge = Convert.ToDouble(SelectlineGetField(ref sqlRabattgruppe, "MENGRABP", "AbMenge"));
                    rabstaffel.Wert = Convert.ToDouble(SelectlineGetField(ref sqlRabattgruppe, "MENGRABP", "Rabatt")) * -1;
                    this.RabattstaffelListe.Add(rabstaffel);
                    sqlRabattgruppe.Next();
                }
                sqlRabattgruppe.CloseSql();
                #endregion
            }

            List<Rabatt> result = new List<Rabatt>();

            foreach (Rabatt rab in this.RabattstaffelListe)
            {
                if (rab.Nummer == FilterNummer) result.Add(rab);
            }

            return result;
        }

        /// <summary>
        /// Preis berechnen
        /// </summary>
        /// <param name="intPreistyp">-1=manuell, 0=Kalkulationspreis mit Spanne(%), 1=listenpreis-rabatt(%), 2=Kalkulationspreis+aufschlag(%) </param>
        /// <param name="dblKP">Kalkulationspreis</param>
        /// <param name="dblLP">Listenpreis</param>
        /// <param name="dblKWert">Kalkulationswert</param>
        /// <param name="boolBrutto">brutto</param>
        /// <param name="dblSteuer">Steuer</param>
        /// <param name="intRundung">0=keine Rundung, sonst Rundung auf Log10(intRundung) Nachkommastellen</param>
        /// <returns></returns>
        private double GetPreis(int intPreistyp, double dblKP, double dblLP, double dblKWert, bool boolBrutto, double dblSteuer, int intRundung ,ref WelviTix.Daten.Daten varArtikel)
        {
            decimal dec100 = 100m;
            decimal decPreis = 0m;
            decimal decKP = Convert.ToDecimal(dblKP);
            decimal decLP = Convert.ToDecimal(dblLP);
            decimal decKWert = Convert.ToDecimal(dblKWert);
            decimal decSteuer = Convert.ToDecimal(dblSteuer);

            if (intPreistyp == 0) decPreis = decKP / (dec100 - decKWert) * dec100;
            if (intPreistyp == 1) decPreis = decLP * (dec100 - decKWert) / dec100;
            if (intPreistyp == 2) decPreis = decKP * (dec100 + decKWert) / dec100;
            if (intPreistyp == -1)
            {
                decPreis = decKWert;
                if (boolBrutto) decPreis = decPreis / (1 + (decSteuer / dec100));
            }

            if (intRundung > 0 && Convert.ToBoolean(Option.GetOption("SelectlineRundungBeachten","false")))
            {
               if (boolBrutto) decPreis = decPreis * (1 + (decSteuer / dec100));

               int intNachkommastellen = Convert.ToInt32(Math.Log10(intRundung));

               decPreis = Math.Round(decPreis, intNachkommastellen, MidpointRounding.AwayFromZero);

               if (boolBrutto) decPreis = decPreis / (1 + (decSteuer / dec100));
            }

            return Convert.ToDouble(decPreis);
        }

        /// <summary>
        /// Artikelbezeichnung holen
        /// </summary>
        /// <param name="varArtikel">Artikel-Daten</param>
        private void GetArtikelText(ref WelviTix.Daten.Daten varArtikel)
        {
            Sql sql = new Sql();
            string strSql = "";
            OleQuery sqlText;
            WelviTix.Daten.Daten varText = null;

            string strArtikelnummer = varArtikel.GetAttribut("Nummer");

            #region sql
            sql.AddSelect("ART", new string[] { "Artikelnummer" });
            sql.AddSelect("ART", Option.GetOption("SelectlineBezeichnung"));
            sql.AddSelect("ART", Option.GetOption("SelectlineZusatz"));
            sql.AddWhere(string.Format("ART.Artikelnummer='{0}'", SqlString(strArtikelnummer)));

            strSql = sql.GetSql();
            sqlText = oXFakt.CreateQuery("");
            sqlText.SetSqlText(strSql);
            sqlText.OpenSql();
            if (Convert.ToInt32(sqlText.RecordCount()) == 0)
            {
                sqlText.CloseSql();
                return;
            }
            #endregion
            string strBezeichnung = string.Empty;
            string strZusatz = string.Empty;
            string strLangtext = string.Empty;
            string strKurztext = string.Empty;

            #region Artikel ( länderneutral )
            varText = varArtikel.AddDaten(new WelviTix.Daten.Daten("Text"));
            varText.AddAttribut("Sprache", strSpracheMandant);

            if (Option.GetOption("SelectlineBezeichnung") != "")
                strBezeichnung = Convert.ToString(SelectlineGetField(ref sqlText, "ART", Option.GetOption("SelectlineBezeichnung")));
            if (Option.GetOption("SelectlineZusatz") != "")
                strZusatz = Convert.ToString(SelectlineGetField(ref sqlText, "ART", Option.GetOption("SelectlineZusatz")));

            if (Option.GetOption("SelectlineLangtext") != "")
            {
                sql.AddSelect("TEXT", new string[] { "TEXT", "HTMLText" });
                sql.AddWhere(string.Format("TEXT.BLOBKEY='{0}{1}'", SqlString(Option.GetOption("SelectlineLangtext")), SqlString(strArtikelnummer)));
                strSql = sql.GetSql();
                sqlText.CloseSql();
                sqlText = oXFakt.CreateQuery("");
                sqlText.SetSqlText(strSql);
                sqlText.OpenSql();
                if (Convert.ToInt32(sqlText.RecordCount()) > 0)
                {
                    if (Convert.ToBoolean(Option.GetOption("SelectlineLangtextHtml", "false")))
                        strLangtext = Convert.ToString(sqlText.GetField("TEXT_HTMLText"));
                    else
                        strLangtext = Convert.ToString(sqlText.GetField("TEXT_TEXT"));
                }
            }
            if (Option.GetOption("SelectlineKurztext") != "")
            {
                sql.AddSelect("TEXT", new string[] { "TEXT", "HTMLText" });
                sql.AddWhere(string.Format("TEXT.BLOBKEY='{0}{1}'", SqlString(Option.GetOption("SelectlineKurztext")), SqlString(strArtikelnummer)));
                strSql = sql.GetSql();
                sqlText.CloseSql();
                sqlText = oXFakt.CreateQuery("");
                sqlText.SetSqlText(strSql);
                sqlText.OpenSql();
                if (Convert.ToInt32(sqlText.RecordCount()) > 0)
                {
                    if (Convert.ToBoolean(Option.GetOption("SelectlineKurztextHtml", "false")))
                        strKurztext = Convert.ToString(sqlText.GetField("TEXT_HTMLText"));
                    else
                        strKurztext = Convert.ToString(sqlText.GetField("TEXT_TEXT"));
                }
            }
            sqlText.CloseSql();

            varText.AddDaten(new WelviTix.Daten.Daten("Bezeichnung", strBezeichnung));
            varText.AddDaten(new WelviTix.Daten.Daten("Zusatztext", strZusatz));
            varText.AddDaten(new WelviTix.Daten.Daten("Langtext", strLangtext));
            varText.AddDaten(new WelviTix.Daten.Daten("Kurztext", strKurztext));

            #endregion
            #region Artikel ( länderspezifisch )
            string strSprache;
            string strKuerzelSprache;
            foreach (DictionaryEntry arrSprache in arrSprachen)
            {
                strSprache = arrSprache.Value.ToString();
                strKuerzelSprache = arrSprache.Key.ToString();

                sql.AddSelect("ARTBEZ", new string[] { "Bezeichnung", "Zusatz", "Langtext", "Bestelltext", "HTMLLangtext", "HTMLBestelltext" });
                sql.AddWhere(string.Format("ARTBEZ.Artikelnummer='{0}'", SqlString(strArtikelnummer)));
                sql.AddWhere(string.Format("ARTBEZ.Sprache='{0}'", SqlString(strSprache)));
                strSql = sql.GetSql();
                sqlText = oXFakt.CreateQuery("");
                sqlText.SetSqlText(strSql);
                sqlText.OpenSql();

                varText = varArtikel.AddDaten(new WelviTix.Daten.Daten("Text"));
                varText.AddAttribut("Sprache", strKuerzelSprache);

                strBezeichnung = string.Empty;
                strZusatz = string.Empty;
                strLangtext = string.Empty;
                strKurztext = string.Empty;
                if (Convert.ToInt32(sqlText.RecordCount()) > 0)
                {
                    if (Option.GetOption("SelectlineBezeichnung") != "")
                        strBezeichnung = Convert.ToString(sqlText.GetField("ARTBEZ_Bezeichnung"));
                    if (Option.GetOption("SelectlineZusatz") != "")
                        strZusatz = Convert.ToString(sqlText.GetField("ARTBEZ_Zusatz"));
                    if (Option.GetOption("SelectlineLangtextSprache").Trim() != "")
                    {
                        string HTML = "";
                        if (Convert.ToBoolean(Option.GetOption("SelectlineLangtextSpracheHtml", "false"))) HTML = "HTML";
                        strLangtext = Convert.ToString(sqlText.GetField("ARTBEZ_" + HTML + Option.GetOption("SelectlineLangtextSprache")));
                    }
                    if (Option.GetOption("SelectlineKurztextSprache").Trim() != "") 
                    {
                        string HTML = "";
                        if (Convert.ToBoolean(Option.GetOption("SelectlineKurztextSpracheHtml", "false"))) HTML = "HTML";
                        strKurztext = Convert.ToString(sqlText.GetField("ARTBEZ_" + HTML + Option.GetOption("SelectlineKurztextSprache")));
                    }
                }

                sqlText.CloseSql();
                varText.AddDaten(new WelviTix.Daten.Daten("Bezeichnung", strBezeichnung));
                varText.AddDaten(new WelviTix.Daten.Daten("Zusatztext", strZusatz));
                varText.AddDaten(new WelviTix.Daten.Daten("Langtext", strLangtext));
                varText.AddDaten(new WelviTix.Daten.Daten("Kurztext", strKurztext));
            }
            #endregion
        }
        
        /// <summary>
        /// Artikelbild holen
        /// </summary>
        /// <param name="varArtikel">Artikel-Daten</param>
        private void GetArtikelBild(ref WelviTix.Daten.Daten varArtikel)
        {
            Sql sql = new Sql();
            string strSql = "";
            WelviTix.Daten.Daten varBild = null;
            OleQuery sqlBilder;

            string strArtikelnummer = varArtikel.GetAttribut("Nummer");

            sql.AddSelect("BILD", new string[] { "Bild", "Ordnung", "AngelegtAm", "BearbeitetAm" });
            
            sql.AddWhere(string.Format("BILD.Blobkey='AR{0}'", SqlString(strArtikelnummer))); // SL16
            
            strSql = sql.GetSql();
            sqlBilder = oXFakt.CreateQuery("");
            sqlBilder.SetSqlText(strSql);
            sqlBilder.OpenSql();
            sqlBilder.First();
            while (!Convert.ToBoolean(sqlBilder.EoF()))
            {
                object blobdata = sqlBilder.GetField("BILD_Bild");
                byte[] data = null;

                if (blobdata.GetType() == typeof(string)) data = Encoding.Default.GetBytes(blobdata.ToString());
                if (blobdata.GetType() == typeof(byte[])) data = (byte[])blobdata;

                if (data != null && data.Length > 0)
                {
                    varBild = varArtikel.AddDaten(new WelviTix.Daten.Daten("Bild"));
                    varBild.AddAttribut("Position", sqlBilder.GetField("BILD_Ordnung"));

                    // Überprüfung, ob ein Upload notwendig ist
                    System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
                    string md5New = Funktionen.BytesToHexString(md5.ComputeHash(data));
                    varBild.AddAttribut("MD5", md5New);

                    bool updateNecessary = false;

                    if (Convert.ToBoolean(Kommandozeile.getArg("init",false)) || !Convert.ToBoolean(Option.GetOption("AllgemeinBilderInkrementell", "false")))
                    {
                        updateNecessary = true;
                    }
                    else
                    {
                        DateTime AngelegtAm = sqlBilder.GetField("BILD_AngelegtAm").ToString() == "" ? DateTime.MinValue : Convert.ToDateTime(sqlBilder.GetField("BILD_AngelegtAm"));
                        DateTime BearbeitetAm = sqlBilder.GetField("BILD_BearbeitetAm").ToString() == "" ? DateTime.MinValue : Convert.ToDateTime(sqlBilder.GetField("BILD_BearbeitetAm"));
                        if (AngelegtAm >= LetzteUebertragung || BearbeitetAm >= LetzteUebertragung)
                        {
                            updateNecessary = true;
                        }
                    }
                    if (updateNecessary)
                    {
                        varBild.Wert = Convert.ToBase64String(data);
                    }
                }

                sqlBilder.Next();
            }
            sqlBilder.CloseSql();
        }

        /// <summary>
        /// Mapt ein von der Selectline zurückgegebenes Objekt in eine .NET-Struktur
        /// </summary>
        /// <param name="data">Selectline Datenfelder</param>
        /// <returns></returns>
        private byte[] GetBinaryData(object data)
        {
            byte[] result = null;
            if (data.GetType() == typeof(string)) result = Encoding.Default.GetBytes(data.ToString());
            if (data.GetType() == typeof(byte[])) result = (byte[])data;

            return result;
        }

        /// <summary>
        /// Holt, je nach Konfiguration die Lagermenge
        /// </summary>
        /// <param name="varArtikel"></param>
        private void GetArtikelLager(ref WelviTix.Daten.Daten varArtikel)
        {
            string strArtikelnummer = varArtikel.GetAttribut("Nummer");
            Lager oLager;
            oLager = oXFakt.CreateLager();

            // Menge
            double dblGesamtbestandReserviert = oLager.GesamtBestand(strArtikelnummer, "", true);
            double dblGesamtbestandFrei = oLager.GesamtBestand(strArtikelnummer, "", false);

            double dblLagerbestandReserviert = Convert.ToDouble(oXFakt.ArtikelBestand(strArtikelnummer, true));
            double dblLagerbestandFrei = Convert.ToDouble(oXFakt.ArtikelBestand(strArtikelnummer, false));

            double gesamtbestand = dblLagerbestandReserviert; // reservierter Bestand
            double lagerBestandReserve = dblLagerbestandReserviert - dblLagerbestandFrei; // reservierter Bestand - freier Bestand = Reserve
            double lagerBestandSperrlager = dblGesamtbestandReserviert - dblGesamtbestandFrei; // reservierter Bestand im Sperrlager - freier Bestand im Sperrlager = reserve Sperrlager = im Sperrlager
            
            string lager = Option.GetOption("SelectlineLager", "");
            string art = Option.GetOption("SelectlineLagerart", "gesamt");

            double result = 0;

            if (string.IsNullOrEmpty(lager))
            {
                switch (art)
                {
                    case "gesamt":
                        result = gesamtbestand;
                        break;
                    case "sperrlager":
                        result = gesamtbestand - lagerBestandSperrlager;
                        break;
                    case "reserve":
                        result = gesamtbestand - lagerBestandReserve;
                        break;
                    case "sperrlager_reserve":
                        result = gesamtbestand - lagerBestandSperrlager - lagerBestandReserve;
                        break;
                    default:
                        result = gesamtbestand; 
                        break;
                }
            }
            else
            {
                result = oLager.Lagerbestand(strArtikelnummer, lager, "");
            }

            varArtikel.AddDaten(new WelviTix.Daten.Daten("Menge", result));
        }

        /// <summary>
        /// Kunde holen
        /// </summary>
        /// <returns></returns>
        public WelviTix.Daten.Daten GetKunden()
        {
            SortedList<string, string> arrParameter = Funktionen.ParametersatzVerarbeiten(Option.GetOption("KundenFrei"));
            SortedList<string, string> arrParameterLokal = new SortedList<string, string>();
            try
            {
                this.sqlKunden.Next();
            }
            catch
            {
                Sql sql = new Sql();
                sql.AddSelect("KUNDEN", new string[] { "Nummer", "Name", "Zusatz", "Vorname", "Ort", "Plz", "Land", "Strasse", "Anrede", "Telefon1", "Telefon2", "Telefon3", "Fax", "EMail", "StandardLieferadresse", "Preisgruppe", "Preistyp", "Preisverweis", "Rabattgruppe", "SonderRabatt", "CRM_AdressenID", "StandardAnsprechpartner" });

                sql.AddSelect("KUNDEN", Option.GetOption("SelectlineKundeBenutzername"));
                sql.AddSelect("KUNDEN", Option.GetOption("SelectlineKundePasswort"));
                sql.AddSelect("KUNDEN", Option.GetOption("SelectlineLoeschkennzeichenKunde"));

                sql.AddSelect("KUNDEN", arrParameter.Keys);

                if (Convert.ToBoolean(Option.GetOption("SelectlineDatenfilterKundeShopaktiv", "true")))
                {
                    if (this.versionSL.CompareTo(new System.Version("15.1")) >= 0)
                    {
                        sql.AddJoin("ECOMKUNDEN", "ECOMKUNDEN.Kundennummer=KUNDEN.Nummer");
                        sql.AddWhere("ECOMKUNDEN.ShopAktiv=1");
                    }
                    else
                    {
                        sql.AddWhere("KUNDEN." + this.strWhereShopAktiv);
                    }
                }

                sql.AddWhere(Where);
                sql.AddWhere(GetKundenLetzteUebertragung());

                sql.AddOrder("KUNDEN.Nummer");

                string strSql = sql.GetSql();

                #region Kundenabfrage aus Selectline starten
                try
                {
                    sqlKunden = oXFakt.CreateQuery("");
                    sqlKunden.SetSqlText(strSql);
                    sqlKunden.OpenSql();
                    if (Test)
                        log.InfoFormat("SQL Abfrage erfolgreich: {0}", strSql);
                }
                catch
                {
                    log.WarnFormat("SQL Abfrage fehlerhaft: {0}", strSql);
                    Fehler = true;
                }
                if (Test)
                {
                    sqlKunden.CloseSql();
                    sqlKunden = null;
                    return null;
                }
                #endregion
            }

            // Verbindung zur Selectline ist noch aktiv

            if (Convert.ToBoolean(sqlKunden.EoF()))
            {
                // Nächste Kunde ist leer
                sqlKunden.CloseSql();
                sqlKunden = null;
                return null;
            }

            #region Kunde
            WelviTix.Daten.Daten varKunde = new WelviTix.Daten.Daten("Kunde");
            log.DebugFormat("Kunde: {0}, Name: {1}", sqlKunden.GetField("KUNDEN_Nummer"), sqlKunden.GetField("KUNDEN_Name"));

            varKunde.AddAttribut("Nummer", sqlKunden.GetField("KUNDEN_Nummer"));
            bool loeschUmkehren = Convert.ToBoolean(Option.GetOption("SelectlineLoeschkennzeichenKundeUmkehren", "false"));
            if (loeschUmkehren)
                varKunde.AddAttribut("Loeschen", Convert.ToInt32(!Convert.ToBoolean(SelectlineGetField(ref sqlKunden, "KUNDEN", Option.GetOption("SelectlineLoeschkennzeichenKunde")))));
            else 
                varKunde.AddAttribut("Loeschen", Convert.ToInt32(SelectlineGetField(ref sqlKunden, "KUNDEN", Option.GetOption("SelectlineLoeschkennzeichenKunde"))));
            varKunde.AddDaten(new WelviTix.Daten.Daten("StandardLieferadresse", SelectlineGetField(ref sqlKunden, "KUNDEN", "StandardLieferadresse")));
            varKunde.AddDaten(new WelviTix.Daten.Daten("Preisgruppe", sqlKunden.GetField("KUNDEN_Preisgruppe")));
            varKunde.AddDaten(new WelviTix.Daten.Daten("Preistyp", sqlKunden.GetField("KUNDEN_Preistyp")));
            varKunde.AddDaten(new WelviTix.Daten.Daten("Preisverweis", sqlKunden.GetField("KUNDEN_Preisverweis")));
            varKunde.AddDaten(new WelviTix.Daten.Daten("SonderRabatt", Convert.ToDouble(sqlKunden.GetField("KUNDEN_SonderRabatt"))));
            varKunde.AddDaten(new WelviTix.Daten.Daten("StandardAnsprechpartner", SelectlineGetField(ref sqlKunden, "KUNDEN", "StandardAnsprechpartner")));
            varKunde.AddDaten(new WelviTix.Daten.Daten("CRM_AdressenID", SelectlineGetField(ref sqlKunden, "KUNDEN", "CRM_AdressenID")));
            varKunde.AddDaten(new WelviTix.Daten.Daten("Rabattgruppe", sqlKunden.GetField("KUNDEN_Rabattgruppe")));
            varKunde.AddDaten(new WelviTix.Daten.Daten("Benutzer", SelectlineGetField(ref sqlKunden, "KUNDEN", Option.GetOption("SelectlineKundeBenutzername"))));
            varKunde.AddDaten(new WelviTix.Daten.Daten("Passwort", SelectlineGetField(ref sqlKunden, "KUNDEN", Option.GetOption("SelectlineKundePasswort"))));
            #endregion

            #region Adresse
            WelviTix.Daten.Daten varAdresse = null;
            // Rechnungsadresse
            varAdresse = varKunde.AddDaten(new WelviTix.Daten.Daten("Adresse"));
            varAdresse.AddAttribut("Typ", "R");
            varAdresse.AddDaten(new WelviTix.Daten.Daten("Anrede", sqlKunden.GetField("KUNDEN_Anrede")));
            varAdresse.AddDaten(new WelviTix.Daten.Daten("Vorname", sqlKunden.GetField("KUNDEN_Vorname")));
            varAdresse.AddDaten(new WelviTix.Daten.Daten("Name", sqlKunden.GetField("KUNDEN_Name")));
            varAdresse.AddDaten(new WelviTix.Daten.Daten("Zusatz", sqlKunden.GetField("KUNDEN_Zusatz")));
            varAdresse.AddDaten(new WelviTix.Daten.Daten("Land", sqlKunden.GetField("KUNDEN_Land")));
            varAdresse.AddDaten(new WelviTix.Daten.Daten("Plz", sqlKunden.GetField("KUNDEN_Plz")));
            varAdresse.AddDaten(new WelviTix.Daten.Daten("Ort", sqlKunden.GetField("KUNDEN_Ort")));
            varAdresse.AddDaten(new WelviTix.Daten.Daten("Strasse", sqlKunden.GetField("KUNDEN_Strasse")));
            varAdresse.AddDaten(new WelviTix.Daten.Daten("TelefonPrivat", sqlKunden.GetField("KUNDEN_Telefon1")));
            varAdresse.AddDaten(new WelviTix.Daten.Daten("TelefonGeschaeft", sqlKunden.GetField("KUNDEN_Telefon2")));
            varAdresse.AddDaten(new WelviTix.Daten.Daten("TelefonMobil", sqlKunden.GetField("KUNDEN_Telefon3")));
            varAdresse.AddDaten(new WelviTix.Daten.Daten("Telefon1", sqlKunden.GetField("KUNDEN_Telefon1")));
            varAdresse.AddDaten(new WelviTix.Daten.Daten("Telefon2", sqlKunden.GetField("KUNDEN_Telefon2")));
            varAdresse.AddDaten(new WelviTix.Daten.Daten("Telefon3", sqlKunden.GetField("KUNDEN_Telefon3")));
            varAdresse.AddDaten(new WelviTix.Daten.Daten("Fax", sqlKunden.GetField("KUNDEN_Fax")));
            varAdresse.AddDaten(new WelviTix.Daten.Daten("Email", sqlKunden.GetField("KUNDEN_EMail")));
            #endregion

            #region JSON-Daten Kunde
            arrParameterLokal.Clear();
            arrParameterLokal["Anrede"] = Convert.ToString(sqlKunden.GetField("KUNDEN_Anrede"));
            arrParameterLokal["Vorname"] = Convert.ToString(sqlKunden.GetField("KUNDEN_Vorname"));
            arrParameterLokal["Name"] = Convert.ToString(sqlKunden.GetField("KUNDEN_Name"));
            arrParameterLokal["Zusatz"] = Convert.ToString(sqlKunden.GetField("KUNDEN_Zusatz"));
            arrParameterLokal["Land"] = Convert.ToString(sqlKunden.GetField("KUNDEN_Land"));
            arrParameterLokal["PLZ"] = Convert.ToString(sqlKunden.GetField("KUNDEN_Plz"));
            arrParameterLokal["Ort"] = Convert.ToString(sqlKunden.GetField("KUNDEN_Ort"));
            arrParameterLokal["Strasse"] = Convert.ToString(sqlKunden.GetField("KUNDEN_Strasse"));
            arrParameterLokal["Telefon"] = Convert.ToString(sqlKunden.GetField("KUNDEN_Telefon1"));
            arrParameterLokal["Telefon2"] = Convert.ToString(sqlKunden.GetField("KUNDEN_Telefon2"));
            arrParameterLokal["Telefon3"] = Convert.ToString(sqlKunden.GetField("KUNDEN_Telefon3"));
            arrParameterLokal["Fax"] = Convert.ToString(sqlKunden.GetField("KUNDEN_Fax"));
            arrParameterLokal["EMail"] = Convert.ToString(sqlKunden.GetField("KUNDEN_EMail"));

            foreach (KeyValuePair<string, string> item in arrParameter)
            {
                arrParameterLokal[item.Value] = Convert.ToString(SelectlineGetField(ref sqlKunden, "KUNDEN", item.Key));
            }
            varAdresse = varKunde.AddDaten(new WelviTix.Daten.Daten("Daten"));
            varAdresse.AddAttribut("Kennung", "adresse");
            varAdresse.AddAttribut("Key1", "rechnung");
            varAdresse.AddAttribut("Format", "json");

            using (Jayrock.Json.JsonWriter jsonWriter = new Jayrock.Json.JsonTextWriter())
            {
                Jayrock.Json.JsonObject json = new Jayrock.Json.JsonObject(arrParameterLokal);
                json.Export(jsonWriter);
                varAdresse.AddDaten(new WelviTix.Daten.Daten("Wert", jsonWriter.ToString()));
            }

            #endregion
            GetKundeLieferadresse(ref varKunde);
            GetKundeKontaktadresse(ref varKunde);

            #region Freie Kundenfelder
            WelviTix.Daten.Daten varFrei = varKunde.AddDaten(new WelviTix.Daten.Daten("Freie"));
            foreach (KeyValuePair<string, string> item in arrParameter)
            {
                varFrei.AddDaten(new WelviTix.Daten.Daten(item.Value, SelectlineGetField(ref sqlKunden, "KUNDEN", item.Key)));
            }
            #endregion

            GetKundeBeleg(ref varKunde);
            return varKunde;
        }

        /// <summary>
        /// Belegdaten ohne Kundenfilter ermitteln
        /// </summary>
        public void GetKundeBeleg()
        {
            WelviTix.Daten.Daten varKunde = null;

            GetKundeBeleg(ref varKunde);
        }

        /// <summary>
        /// Belegdaten ermitteln
        /// </summary>
        /// <param name="varKunde">Kunden-Daten oder null</param>
        private void GetKundeBeleg(ref WelviTix.Daten.Daten varKunde)
        {
            Sql sql = new Sql();
            string strSql = "";

            OleQuery sqlBelegKopf;
            SortedList<string, string> arrFelder = new SortedList<string, string>();
            string field;

            string[] arrFelderBasis = new string[] {"Adressnummer","Anrede","Anzeigename" ,"Belegnummer","Belegrabatt","Belegtyp","Brutto","Datum" ,"Erloes","ErloesEuro","EuroBrutto","EuroNetto","EuroSteuer","Firma","FremdwaehrungBrutto","FremdwaehrungNetto","FremdwaehrungSteuer" ,"Gewicht","IhrAuftrag","IhrAuftragVom","IhrZeichen","Land","Lieferbedingung","Liefertermin","LText1","LText2","Name","Netto","Ort","Plz","Preisgruppe","PreisTyp","Rabattgruppe","RundungBel","RundungPos","Status","Steuer","Strasse","UebernahmeOffen","UnserZeichen","Vorname","Waehrungscode","Zahlungsbedingung","Zahlungsziel","Zahlungszieltyp","Zusatz","Zusatz2","Zusatz3"};
            for (int i = 0; i < arrFelderBasis.Length; i++)
            {
                field = arrFelderBasis[i];
                arrFelder.Add(field, field);
            }
            sql.AddSelect("BELEG", arrFelder.Keys);

            SortedList<string, string> arrFelderFrei = Funktionen.ParametersatzVerarbeiten(Option.GetOption("BelegFrei"));
            sql.AddSelect("BELEG", arrFelderFrei.Keys);

            if (varKunde != null)
            {
                sql.AddWhere("BELEG.Adressnummer='" + SqlString(varKunde.GetAttribut("Nummer")) + "'");
            }
            sql.AddWhere(string.Format("BELEG.Belegtyp in ({0})", Funktionen.Implode(",", SqlStrings(Funktionen.SortedList2ArrayList(this.arrBelegarten.GetKeyList())), "'")));
            sql.AddWhere(Option.GetOption("SelectlineDatenfilterBeleg"));
            sql.AddOrder("BELEG.Datum desc");
            sql.AddOrder("BELEG.Belegnummer desc");

            try
            {
                strSql = sql.GetSql();
                sqlBelegKopf = oXFakt.CreateQuery("");
                sqlBelegKopf.SetSqlText(strSql);
                sqlBelegKopf.OpenSql();
                if (Test)
                    log.InfoFormat("SQL Abfrage erfolgreich: {0}", strSql);
                else
                {
                    string belegtyp = "";
                    object datum = null;
                    string belegnummer = "";
                    string preistyp = "";
                    WelviTix.Daten.Daten varBelegKopf = null;
                    SortedList arrParameterLokal = new SortedList();
                    SortedList arrParameterGesamt = new SortedList();

                    sqlBelegKopf.First();
                    while (!Convert.ToBoolean(sqlBelegKopf.EoF()))
                    {
                        arrParameterLokal.Clear();

                        belegtyp = Convert.ToString(sqlBelegKopf.GetField("BELEG_Belegtyp"));
                        datum = sqlBelegKopf.GetField("BELEG_Datum");
                        belegnummer = Convert.ToString(sqlBelegKopf.GetField("BELEG_Belegnummer"));
                        preistyp = Convert.ToString(sqlBelegKopf.GetField("BELEG_PreisTyp")); // Preistyp des Beleges (N = Netto / B = Brutto)

                        arrParameterGesamt.Clear();
                        #region Datenfelder
                        foreach (KeyValuePair<string, string> item in arrFelder)
                        {
                            arrParameterGesamt[item.Value] = PrepareValue(SelectlineGetField(ref sqlBelegKopf, "BELEG", item.Key));
                        }
                        foreach (KeyValuePair<string, string> item in arrFelderFrei)
                        {
                            arrParameterGesamt[item.Value] = PrepareValue(SelectlineGetField(ref sqlBelegKopf, "BELEG", item.Key));
                        }
                        #endregion
                        arrParameterLokal["_Kopf"] = arrParameterGesamt.Clone();
                        arrParameterLokal["_Lieferadresse"] = GetKundeBelegLieferadresse(belegtyp, belegnummer);
                        arrParameterLokal["_Positionen"] = GetKundeBelegpositionen(belegtyp, belegnummer, preistyp);
                        arrParameterLokal["_Pakete"] = GetKundeBelegPaketdaten(belegtyp, belegnummer);

                        varBelegKopf = varKunde.AddDaten(new WelviTix.Daten.Daten("Daten"));
                        varBelegKopf.AddAttribut("Kennung", "beleg");
                        varBelegKopf.AddAttribut("Key1", belegtyp);
                        varBelegKopf.AddAttribut("Key2", belegnummer);
                        varBelegKopf.AddAttribut("Key3", datum);
                        varBelegKopf.AddAttribut("Format", "json");

                        using (Jayrock.Json.JsonWriter jsonWriter = new Jayrock.Json.JsonTextWriter())
                        {
                            Jayrock.Json.JsonObject json = new Jayrock.Json.JsonObject(arrParameterLokal);
                            json.Export(jsonWriter);
                            varBelegKopf.AddDaten(new WelviTix.Daten.Daten("Wert", jsonWriter.ToString()));
                        }
                        sqlBelegKopf.Next();
                    }
                }
                sqlBelegKopf.CloseSql();
            }
            catch
            {
                log.WarnFormat("SQL Abfrage fehlerhaft: {0}", strSql);
                Fehler = true;
            }
        }

        /// <summary>
        /// Die Belegpositionen ermitteln - nur für Test-Schnittstelle verwendet
        /// </summary>
        public void GetKundeBelegpositionen()
        {
            GetKundeBelegpositionen(null, null, null);
        }

        /// <summary>
        /// Belegpositionen holen
        /// </summary>
        /// <param name="belegtyp">Belegtyp</param>
        /// <param name="belegnummer">Belegnummer</param>
        /// <param name="preistyp"></param>
        /// <returns>SortedList mit den Belegposition (key = Beleg-Kennung, value = Hashtable aller Werte ) </returns>
        private SortedList GetKundeBelegpositionen(string belegtyp, string belegnummer, string preistyp) 
        {
            Sql sql = new Sql();
            string strSql = "";

            OleQuery sqlBelegpos;
            SortedList arrBelegpos = new SortedList();
            SortedList<string, string> arrFelder = new SortedList<string, string>();
            string field;

            string strKennung = "";
            double steuer = 0;

            string[] arrFelderBasis = new string[] { "Artikelnummer", "Bezeichnung", "EditMenge", "Eingabemenge", "Einzelpreis", "Gesamtpreis", "Gewicht", "Hauptkennung", "Kennung", "Menge", "Mengeneinheit", "Netto", "NettoEuro", "Posnummer", "Postext", "Preiseinheit", "Preismenge", "Preismengeneinheit", "Rabatt", "Rabatt2", "Rabattfaehig", "RNetto", "RNettoEuro", "SerieCharge", "Skontofaehig", "Status", "Steuerprozent", "Termin", "Uebernahme", "UebernahmeOffen", "Verwendet", "Vorgaenger", "Zeilentyp", "Zusatz" };
            for (int i = 0; i < arrFelderBasis.Length; i++)
            {
                field = arrFelderBasis[i];
                arrFelder.Add(field, field);
            }
            sql.AddSelect("BELEGP", arrFelder.Keys);

            SortedList<string, string> arrFelderFrei = Funktionen.ParametersatzVerarbeiten(Option.GetOption("BelegpositionFrei"));
            sql.AddSelect("BELEGP", arrFelderFrei.Keys);

            if (belegtyp != null && belegnummer != null)
            {
                sql.AddWhere(string.Format("BELEGP.Belegtyp='{0}'", SqlString(belegtyp)));
                sql.AddWhere(string.Format("BELEGP.Belegnummer='{0}'", SqlString(belegnummer)));
            }
            sql.AddWhere(Option.GetOption("SelectlineDatenfilterBelegposition"));
            sql.AddOrder("BELEGP.Kennung");

            try
            {
                strSql = sql.GetSql();
                sqlBelegpos = oXFakt.CreateQuery("");
                sqlBelegpos.SetSqlText(strSql);
                sqlBelegpos.OpenSql();
                if (Test)
                    log.InfoFormat("SQL Abfrage erfolgreich: {0}", strSql);
                else
                {
                    strKennung = "";
                    steuer = 0;
                    SortedList arrHashtableBelegp = new SortedList();

                    sqlBelegpos.First();
                    while (!Convert.ToBoolean(sqlBelegpos.EoF()))
                    {
                        // Kennung als Guid formatieren, sonst unverändert übernehmen
                        try
                        {
                            strKennung = new Guid(Convert.ToString(sqlBelegpos.GetField("BELEGP_Kennung"))).ToString();
                        }
                        catch (System.FormatException)
                        {
                            strKennung = Convert.ToString(sqlBelegpos.GetField("BELEGP_Kennung"));
                        }
                        arrHashtableBelegp.Clear();
                        #region Datenfelder
                        foreach (KeyValuePair<string, string> item in arrFelder)
                        {
                            arrHashtableBelegp[item.Value] = PrepareValue(SelectlineGetField(ref sqlBelegpos, "BELEGP", item.Key));
                        }
                        foreach (KeyValuePair<string, string> item in arrFelderFrei)
                        {
                            arrHashtableBelegp[item.Value] = PrepareValue(SelectlineGetField(ref sqlBelegpos, "BELEGP", item.Key));
                        }
                        steuer = Convert.ToDouble(SelectlineGetField(ref sqlBelegpos, "BELEGP", "Steuerprozent"));
                        double menge = Convert.ToDouble(SelectlineGetField(ref sqlBelegpos, "BELEGP", "Menge"));
                        #endregion

                        arrHashtableBelegp["syEinzelpreisNetto"] = PrepareValue(SelectlineGetField(ref sqlBelegpos, "BELEGP", "Einzelpreis"));
                        arrHashtableBelegp["syGesamtpreisNetto"] = PrepareValue(SelectlineGetField(ref sqlBelegpos, "BELEGP", "Gesamtpreis"));
                        arrHashtableBelegp["syEinzelpreisBrutto"] = PrepareValue(SelectlineGetField(ref sqlBelegpos, "BELEGP", "Einzelpreis"));
                        arrHashtableBelegp["syGesamtpreisBrutto"] = PrepareValue(SelectlineGetField(ref sqlBelegpos, "BELEGP", "Gesamtpreis"));

                        if (preistyp == "N")
                        {
                            arrHashtableBelegp["syEinzelpreisBrutto"] = PrepareValue(NettoBrutto(SelectlineGetField(ref sqlBelegpos, "BELEGP", "Einzelpreis"), preistyp, steuer));
                            arrHashtableBelegp["syGesamtpreisBrutto"] = PrepareValue(NettoBrutto(SelectlineGetField(ref sqlBelegpos, "BELEGP", "Gesamtpreis"), preistyp, steuer));
                        }
                        if (preistyp == "B")
                        {
                            arrHashtableBelegp["syEinzelpreisNetto"] = PrepareValue(NettoBrutto(SelectlineGetField(ref sqlBelegpos, "BELEGP", "Einzelpreis"), preistyp, steuer));
                            arrHashtableBelegp["syGesamtpreisNetto"] = PrepareValue(NettoBrutto(SelectlineGetField(ref sqlBelegpos, "BELEGP", "Gesamtpreis"), preistyp, steuer));
                        }

                        arrBelegpos[strKennung] = arrHashtableBelegp.Clone();
                        sqlBelegpos.Next();
                    }
                }
                sqlBelegpos.CloseSql();
            }
            catch(Exception ex)
            {
                log.WarnFormat("SQL Abfrage fehlerhaft: {0} ({1})", strSql, ex.Message);
                Fehler = true;
            }
            return arrBelegpos;
        }

        /// <summary>
        /// Paketeinformationen
        /// </summary>
        /// <param name="belegtyp">Belegtyp</param>
        /// <param name="belegnummer">Belegnummer</param>
        /// <returns>Array-Liste mit den Paketen (key = Paketzähler, value = Hashtable der Werte)</returns>
        private SortedList GetKundeBelegPaketdaten(string belegtyp, string belegnummer)
        {
            Sql sql = new Sql();
            string strSql = "";
            OleQuery sqlPaket;
            SortedList arrPakete = new SortedList();
            SortedList<string, string> arrFelder = new SortedList<string, string>();
            string field;

            string strZaehler ="";

            string[] arrFelderBasis = new string[] { "Zaehler", "Paketnummer", "Gewicht" };
            for (int i = 0; i < arrFelderBasis.Length; i++)
            {
                field = arrFelderBasis[i];
                arrFelder.Add(field, field);
            }
            sql.AddSelect("PAKET", arrFelder.Keys);
            sql.AddWhere(string.Format("PAKET.Belegtyp='{0}'", SqlString(belegtyp)));
            sql.AddWhere(string.Format("PAKET.Belegnummer='{0}'", SqlString(belegnummer)));
            sql.AddOrder("PAKET.Zaehler");

            try
            {
                strSql = sql.GetSql();
                sqlPaket = oXFakt.CreateQuery("");
                sqlPaket.SetSqlText(strSql);
                sqlPaket.OpenSql();

                strZaehler = "";
                SortedList arrHashtablePaket = new SortedList();

                sqlPaket.First();
                while (!Convert.ToBoolean(sqlPaket.EoF()))
                {
                   
                        strZaehler = Convert.ToString(sqlPaket.GetField("PAKET_Zaehler"));
                        arrHashtablePaket.Clear();
                        foreach (KeyValuePair<string, string> item in arrFelder)
                        {
                            arrHashtablePaket[item.Value] = Convert.ToString(SelectlineGetField(ref sqlPaket, "PAKET", item.Key));
                        }

                        arrPakete[strZaehler] = arrHashtablePaket.Clone();
                        sqlPaket.Next();
                }
                sqlPaket.CloseSql();
            }
            catch
            {
                log.WarnFormat("SQL Abfrage fehlerhaft: {0}", strSql);
                Fehler = true;
            }
            return arrPakete;
        }

        /// <summary>
        /// Die Lieferadressen ermitteln
        /// </summary>
        /// <param name="belegtyp">Belegtyp</param>
        /// <param name="belegnummer">Belegnummer</param>
        /// <returns>Array-Liste mit den Lieferdaten (key = Feldname, value = Wert)</returns>
        private SortedList GetKundeBelegLieferadresse(string belegtyp, string belegnummer)
        {
            Sql sql = new Sql();
            string strSql = "";
            OleQuery sqlLieferadresse;

            SortedList arrLieferadresse = new SortedList();
            SortedList<string, string> arrFelder = new SortedList<string, string>();
            string field;

            string[] arrFelderBasis = new string[] { "Adresse", "Adresstyp", "Anrede", "EMail", "Fax", "Firma", "Land", "Name", "Ort", "PLZ", "Strasse", "Telefon", "Telefon2", "Telefon3", "Vorname", "Zusatz", "Zusatz2", "Zusatz3" };
            for (int i = 0; i < arrFelderBasis.Length; i++)
            {
                field = arrFelderBasis[i];
                arrFelder.Add(field, field);
            }
            sql.AddSelect("ADRESS", arrFelder.Keys);

            sql.AddWhere(string.Format("ADRESS.Adresstyp='Q{0}{1}'", SqlString(belegtyp), SqlString(belegnummer)));

            try
            {
                strSql = sql.GetSql();
                sqlLieferadresse = oXFakt.CreateQuery("");
                sqlLieferadresse.SetSqlText(strSql);
                sqlLieferadresse.OpenSql();


                sqlLieferadresse.First();
                while (!Convert.ToBoolean(sqlLieferadresse.EoF()))
                {
                    foreach (KeyValuePair<string, string> item in arrFelder)
                    {
                        arrLieferadresse[item.Value] = Convert.ToString(SelectlineGetField(ref sqlLieferadresse, "ADRESS", item.Key));
                    }
                    break;
                }
                sqlLieferadresse.CloseSql();
            }
            catch
            {
                log.WarnFormat("SQL Abfrage fehlerhaft: {0}", strSql);
                Fehler = true;
            }
            return arrLieferadresse;
        }

        /// <summary>
        /// Die Kontaktadressen ermitteln
        /// </summary>
        public void GetKundeKontaktadresse()
        {
            WelviTix.Daten.Daten varKunde = null;

            GetKundeKontaktadresse(ref varKunde);
        }

        /// <summary>
        /// Die Kontaktadressen ermitteln
        /// </summary>
        /// <param name="varKunde">Kunden-Daten oder null</param>
        private void GetKundeKontaktadresse(ref WelviTix.Daten.Daten varKunde)
        {
            Sql sql = new Sql();
            string strSql = "";
            OleQuery sqlKontaktadresse;
            SortedList<string, string> arrFelder = new SortedList<string, string>();
            SortedList<string, string> arrParameterFrei = Funktionen.ParametersatzVerarbeiten(Option.GetOption("KontaktadresseFrei"));
            string field;

            string[] arrFelderBasis = new string[] { "Id", "Hauptadresse", "Anrede", "Vorname", "Name", "Zusatz", "Strasse", "Land", "PLZ", "Ort", "Telefon1", "Telefon2", "Telefon3", "Fax", "Email" };
            for (int i = 0; i < arrFelderBasis.Length; i++)
            {
                field = arrFelderBasis[i];
                arrFelder.Add(field, field);
            }
            sql.AddSelect("CRM_ADRESSEN", arrFelder.Keys);

            sql.AddSelect("CRM_ADRESSEN", Option.GetOption("SelectlineKundeBenutzernameKontakt"));
            sql.AddSelect("CRM_ADRESSEN", Option.GetOption("SelectlineKundePasswortKontakt"));

            sql.AddSelect("CRM_ADRESSEN", arrParameterFrei.Keys);


            if (varKunde != null)
            {
                sql.AddWhere("CRM_ADRESSEN.Hauptadresse='" + SqlString(varKunde.GetWert("CRM_AdressenID")) + "'");
            }
            sql.AddWhere(Option.GetOption("SelectlineDatenfilterKontaktadresse"));

            try
            {
                strSql = sql.GetSql();
                sqlKontaktadresse = oXFakt.CreateQuery("");
                sqlKontaktadresse.SetSqlText(strSql);
                sqlKontaktadresse.OpenSql();
                if (Test)
                    log.InfoFormat("SQL Abfrage erfolgreich: {0}", strSql);
                else
                {
                    string strId = "";
                    WelviTix.Daten.Daten varKontaktadresse = null;
                    SortedList arrKontaktdaten = new SortedList();

                    sqlKontaktadresse.First();
                    while (!Convert.ToBoolean(sqlKontaktadresse.EoF()))
                    {
                        arrKontaktdaten.Clear();

                        strId = varKunde.GetWert("StandardAnsprechpartner");
                        arrKontaktdaten["Benutzer"] = SelectlineGetField(ref sqlKontaktadresse, "CRM_ADRESSEN", Option.GetOption("SelectlineKundeBenutzernameKontakt"));
                        arrKontaktdaten["Passwort"] = SelectlineGetField(ref sqlKontaktadresse, "CRM_ADRESSEN", Option.GetOption("SelectlineKundePasswortKontakt"));

                        foreach (KeyValuePair<string, string> item in arrFelder)
                        {
                            arrKontaktdaten[item.Value] = Convert.ToString(SelectlineGetField(ref sqlKontaktadresse, "CRM_ADRESSEN", item.Key));
                        }
                        foreach (KeyValuePair<string, string> item in arrParameterFrei)
                        {
                            arrKontaktdaten[item.Value] = Convert.ToString(SelectlineGetField(ref sqlKontaktadresse, "CRM_ADRESSEN", item.Key));
                        }

                        varKontaktadresse = varKunde.AddDaten(new WelviTix.Daten.Daten("Daten"));
                        varKontaktadresse.AddAttribut("Kennung", "adresse");
                        varKontaktadresse.AddAttribut("Key1", "kontakt");
                        if (strId == Convert.ToString(sqlKontaktadresse.GetField("CRM_ADRESSEN_Id")))
                            varKontaktadresse.AddAttribut("Key2", "standard");

                        varKontaktadresse.AddAttribut("Format", "json");
                        using (Jayrock.Json.JsonWriter jsonWriter = new Jayrock.Json.JsonTextWriter())
                        {
                            Jayrock.Json.JsonObject json = new Jayrock.Json.JsonObject(arrKontaktdaten);
                            json.Export(jsonWriter);
                            varKontaktadresse.AddDaten(new WelviTix.Daten.Daten("Wert", jsonWriter.ToString()));
                        }
                        sqlKontaktadresse.Next();
                    }
                }
                sqlKontaktadresse.CloseSql();
            }
            catch
            {
                log.WarnFormat("SQL Abfrage fehlerhaft: {0}", strSql);
                Fehler = true;
            }
        }

        /// <summary>
        /// Die Lieferadressen und die Daten ermitteln
        /// </summary>
        public void GetKundeLieferadresse()
        {
            WelviTix.Daten.Daten varKunde = null;
            GetKundeLieferadresse(ref varKunde);
        }

        /// <summary>
        /// Lieferadressen holen
        /// </summary>
        /// <param name="varKunde"></param>
        private void GetKundeLieferadresse(ref WelviTix.Daten.Daten varKunde)
        {
            Sql sql = new Sql();
            string strSql = "";
            OleQuery sqlLieferadresse;
            SortedList<string, string> arrFelder = new SortedList<string, string>();
            SortedList<string, string> arrParameterFrei = Funktionen.ParametersatzVerarbeiten(Option.GetOption("LieferadresseFrei"));
            string field;

            string[] arrFelderBasis = new string[] { "Adresse", "Anrede", "Vorname", "Name", "Zusatz", "Strasse", "Land", "PLZ", "Ort", "Telefon", "Telefon2", "Telefon3", "Fax", "EMail" };
            for (int i = 0; i < arrFelderBasis.Length; i++)
            {
                field = arrFelderBasis[i];
                arrFelder.Add(field, field);
            }
            sql.AddSelect("ADRESS", arrFelder.Keys);

            sql.AddSelect("ADRESS", Option.GetOption("SelectlineKundeBenutzernameKontakt"));
            sql.AddSelect("ADRESS", Option.GetOption("SelectlineKundePasswortKontakt"));

            if (varKunde != null)
            {
                sql.AddWhere("ADRESS.Adresstyp='KUL" + SqlString(varKunde.GetAttribut("Nummer")) + "'");
            }
            sql.AddSelect("ADRESS", arrParameterFrei.Keys);
            sql.AddWhere(Option.GetOption("SelectlineDatenfilterLieferadresse"));
            
            try
            {
                strSql = sql.GetSql();
                sqlLieferadresse = oXFakt.CreateQuery("");
                sqlLieferadresse.SetSqlText(strSql);
                sqlLieferadresse.OpenSql();
                if (Test)
                    log.InfoFormat("SQL Abfrage erfolgreich: {0}", strSql);
                else
                {
                    string strStandardLieferadresse = "";
                    WelviTix.Daten.Daten varLieferadresse = null;

                    SortedList arrLieferdaten = new SortedList();
                    sqlLieferadresse.First();
                    while (!Convert.ToBoolean(sqlLieferadresse.EoF()))
                    {
                        arrLieferdaten.Clear();
                        strStandardLieferadresse = varKunde.GetWert("StandardLieferadresse");
                        arrLieferdaten["Benutzer"] = SelectlineGetField(ref sqlLieferadresse, "ADRESS", Option.GetOption("SelectlineKundeBenutzernameKontakt"));
                        arrLieferdaten["Passwort"] = SelectlineGetField(ref sqlLieferadresse, "ADRESS", Option.GetOption("SelectlineKundePasswortKontakt"));

                        foreach (KeyValuePair<string, string> item in arrFelder)
                        {
                            arrLieferdaten[item.Value] = Convert.ToString(SelectlineGetField(ref sqlLieferadresse, "ADRESS", item.Key));
                        }

                        foreach (KeyValuePair<string, string> item in arrParameterFrei)
                        {
                            arrLieferdaten[item.Value] = Convert.ToString(SelectlineGetField(ref sqlLieferadresse, "ADRESS", item.Key));
                        }

                        varLieferadresse = varKunde.AddDaten(new WelviTix.Daten.Daten("Daten"));
                        varLieferadresse.AddAttribut("Kennung", "adresse");
                        varLieferadresse.AddAttribut("Key1", "liefer");
                        if (strStandardLieferadresse == Convert.ToString(sqlLieferadresse.GetField("ADRESS_Adresse")))
                            varLieferadresse.AddAttribut("Key2", "standard");

                        varLieferadresse.AddAttribut("Format", "json");

                        using (Jayrock.Json.JsonWriter jsonWriter = new Jayrock.Json.JsonTextWriter())
                        {
                            Jayrock.Json.JsonObject json = new Jayrock.Json.JsonObject(arrLieferdaten);
                            json.Export(jsonWriter);
                            varLieferadresse.AddDaten(new WelviTix.Daten.Daten("Wert", jsonWriter.ToString()));
                        }
                        
                        sqlLieferadresse.Next();
                    }
                }
                sqlLieferadresse.CloseSql();
            }
            catch
            {
                log.WarnFormat("SQL Abfrage fehlerhaft: {0}", strSql);
                Fehler = true;
            }
        }


        /// <summary>
        /// Alte Ermittlung der Lieferadresse
        /// </summary>
        /// <param name="varDaten"></param>
        private void GetLieferadresseAlt(ref WelviTix.Daten.Daten varDaten)
        {
            Sql sql = new Sql();
            string strSql = "";
            OleQuery sqlLieferadresse;
            WelviTix.Daten.Daten varLieferadresse = null;

            string strStandardLieferadresse = varDaten.GetWert("StandardLieferadresse");

            sql.AddSelect("ADRESS", new string[] { "Anrede", "Vorname", "Name", "Zusatz", "Strasse", "Land", "PLZ", "Ort" });
            sql.AddWhere(string.Format("ADRESS.Adresse='{0}'", SqlString(strStandardLieferadresse)));
            strSql = sql.GetSql();
            sqlLieferadresse = oXFakt.CreateQuery("");
            sqlLieferadresse.SetSqlText(strSql);
            sqlLieferadresse.OpenSql();
            if (Convert.ToInt32(sqlLieferadresse.RecordCount()) == 0)
            {
                sqlLieferadresse.CloseSql();
                return;
            }

            varLieferadresse = varDaten.AddDaten(new WelviTix.Daten.Daten("Adresse"));
            varLieferadresse.AddAttribut("Typ", "L");
            varLieferadresse.AddDaten(new WelviTix.Daten.Daten("Anrede", sqlLieferadresse.GetField("ADRESS_Anrede")));
            varLieferadresse.AddDaten(new WelviTix.Daten.Daten("Vorname", sqlLieferadresse.GetField("ADRESS_Vorname")));
            varLieferadresse.AddDaten(new WelviTix.Daten.Daten("Name", sqlLieferadresse.GetField("ADRESS_Name")));
            varLieferadresse.AddDaten(new WelviTix.Daten.Daten("Zusatz", sqlLieferadresse.GetField("ADRESS_Zusatz")));
            varLieferadresse.AddDaten(new WelviTix.Daten.Daten("Land", sqlLieferadresse.GetField("ADRESS_Land")));
            varLieferadresse.AddDaten(new WelviTix.Daten.Daten("Plz", sqlLieferadresse.GetField("ADRESS_Plz")));
            varLieferadresse.AddDaten(new WelviTix.Daten.Daten("Ort", sqlLieferadresse.GetField("ADRESS_Ort")));
            varLieferadresse.AddDaten(new WelviTix.Daten.Daten("Strasse", sqlLieferadresse.GetField("ADRESS_Strasse")));

         }

        /// <summary>
        /// Selektiert aus einem SQL.Feld und dem Tabellennamen das Ergebnis ( statt SqlAliases )
        /// </summary>
        /// <param name="strTabelle">Tabellenname</param>
        /// <param name="strFeld">Feldname</param>
        /// <returns></returns>
        private object SelectlineGetField(ref OleQuery sql, string strTabelle, string strFeld)
        {
            string key = "";
            if (strTabelle != "" && strFeld != "")
            {
                // Alias aus Tabellenname und Feldname, auf maximal 128 Zeichen gekürzt
                key = strTabelle + "_" + strFeld;
                return sql.GetField(key.Substring(0, Math.Min(key.Length, Sql.cintMaxAliasLaenge)));
            }
            return key;
        }

        /// <summary>
        /// Sucht den nächsten freien Schlüssel in der Selectline ( z.B. KU_PKEY )
        /// </summary>
        /// <param name="strTabelle">Name der Tabelle ( z.B. KU )</param>
        /// <param name="strFeldKey">Name des Feldes das den Schlüssel in der Tabelle hat ( z.B. KU_PKEY )</param>
        /// <returns></returns>
        private string SetNextKey(string strTabelle, string strFeldKey)
        {
            OleTable oTabelle;
            string strLastKey = "";
            char[] arrLastKey;
            ArrayList neuerKey = new ArrayList();

            SortedList arrNumerisch = new SortedList();
            SortedList arrAlphaKlein = new SortedList();
            SortedList arrAlphaGross = new SortedList();
            char zeichen= '0';
            for (int i = 0; i < 10; i++)
            {
                arrNumerisch[i] = zeichen;
                zeichen++;
            }
            zeichen = 'a';
            for (int i = 0; i < 26; i++)
            {
                arrAlphaKlein[i] = zeichen;
                zeichen++;
            }
            zeichen = 'A';
            for (int i = 0; i < 26; i++)
            {
                arrAlphaGross[i] = zeichen;
                zeichen++;
            }

            oTabelle = oXFakt.CreateTable(strTabelle);
            // Any exception from LastKey, Append, PutField or Post resets the partial key and starts
            // again from a fresh LastKey, up to ten times; then the exception goes to the caller.
            for (int versuch = 1; ; versuch++) // z.Zt. ein kleiner Bug in der Selectline 14, widerspricht der COM API, daher mehrere Versuche
            {
                try
                {
                    string letzterKey = oTabelle.LastKey().ToString();
                    log.DebugFormat("Tabelle {0}, Lastkey {1}", strTabelle, letzterKey);

                    arrLastKey = letzterKey.ToCharArray();
                    Array.Reverse(arrLastKey);

                    int ab = arrLastKey.Length;
                    bool overflow = false;
                    SortedList arrAktuell = null;

                    for (int i = 0; i < arrLastKey.Length; i++)
                    {
                        overflow = false;
                        char buchstabe = arrLastKey[i];
                        if (arrNumerisch.ContainsValue(buchstabe))
                        {
                            arrAktuell = arrNumerisch;
                        }
                        else if (arrAlphaKlein.ContainsValue(buchstabe))
                        {
                            arrAktuell = arrAlphaKlein;
                        }
                        else if (arrAlphaGross.ContainsValue(buchstabe))
                        {
                            arrAktuell = arrAlphaGross;
                        }
                        else
                        {
                            // A character outside the three classes stops the carry at that
                            // position: the carry's '1' goes before it, and it and the characters
                            // to its left are copied back. Example: "AB-99" gives "AB-100".
                            overflow = true;
                            ab = i;
                            break;
                        }
                        int index = arrAktuell.IndexOfValue(buchstabe);
                        if (index == arrAktuell.Count - 1)
                        {
                            overflow = true;
                            neuerKey.Add(arrAktuell[0]);
                        }
                        else
                        {
                            neuerKey.Add(arrAktuell[index + 1]);
                            ab = i+1;
                            break;
                        }
                    }

                    if (overflow) neuerKey.Add('1');
                    for (int i= ab;i < arrLastKey.Length;i++)
                    {
                        neuerKey.Add(arrLastKey[i]);
                    }

                    for (int i = neuerKey.Count - 1; i >= 0; i--)
                    {
                        strLastKey = strLastKey + Convert.ToString(neuerKey[i]);
                    }

                    
                    oTabelle.Append();

                    oTabelle.PutField(strFeldKey, strLastKey);
                    oTabelle.Post();
                    oTabelle = null;
                    return strLastKey;
                }
                catch
                {
                    if (versuch == 10) throw;
                    strLastKey = "";
                    neuerKey.Clear();
                    continue;
                }
             }
        }

        #region Artikel und Kunden-Übermittlungsfilter

        /// <summary>
        /// Where-Condition zum Filtern von nur geänderten Artikel ( inkl. neuere Kalkulationen und Preise ) basierend auf letzter Übertragungszeit
        /// </summary>
        /// <returns></returns>
        private string GetArtikelLetzteUebertragung()
        {
            Sql sql = new Sql();
            string strSql;

            OleQuery sqlData;
            string strRet = "";
            object artikelnummer = null;
            ArrayList alArtikelnummern = new ArrayList();
            string[] listTable = new string[] { "ART", "ARKALK", "ARPREIS" };

            #region Bedingungen die immer hinzugefügt werden
            if (this.LetzteUebertragung == DateTime.MinValue)
            {
                return strRet;
            }
            #endregion

            foreach (string tablename in listTable)
            {
                sql.AddSelect(tablename, new string[] { "Artikelnummer", "GeaendertAm" });
                sql.AddWhere(string.Format("{0}.GeaendertAm >='{1}'", tablename, DateToString(this.LetzteUebertragung)));

                strSql = sql.GetSql();
                sqlData = oXFakt.CreateQuery("");
                sqlData.SetSqlText(strSql);
                sqlData.OpenSql();
                while (!Convert.ToBoolean(sqlData.EoF()))
                {
                    artikelnummer = sqlData.GetField(tablename + "_Artikelnummer");
                    if (!alArtikelnummern.Contains(artikelnummer)) alArtikelnummern.Add(artikelnummer);
                    sqlData.Next();
                }
                sqlData.CloseSql();
            }

            sql.AddSelect("ART", new string[] { "Artikelnummer", "Preisverweis" });
            sql.AddWhere("Preisverweis<>''");
            sql.AddWhere(string.Format("exists (select Artikelnummer from ART _PW where _PW.Artikelnummer=ART.Preisverweis and _PW.GeaendertAm >= '{0}')", DateToString(this.LetzteUebertragung)));
            strSql = sql.GetSql();
            sqlData = oXFakt.CreateQuery("");
            sqlData.SetSqlText(strSql);
            sqlData.OpenSql();
            while (!Convert.ToBoolean(sqlData.EoF()))
            {
                artikelnummer = sqlData.GetField("ART_Artikelnummer"); 
                if (!alArtikelnummern.Contains(artikelnummer)) alArtikelnummern.Add(artikelnummer);
                sqlData.Next();
            }
            sqlData.CloseSql();

            sql.AddSelect("ZUBEHOER", new string[] { "ArtArtikelnummer","Artikelnummer" });
            sql.AddJoin("ART", "ART.Artikelnummer=ZUBEHOER.ArtArtikelnummer");
            sql.AddWhere(string.Format("ART.GeaendertAm >='{0}'", DateToString(this.LetzteUebertragung)));

            strSql = sql.GetSql();
            sqlData = oXFakt.CreateQuery("");
            sqlData.SetSqlText(strSql);
            sqlData.OpenSql();
            while (!Convert.ToBoolean(sqlData.EoF()))
            {
                artikelnummer = sqlData.GetField("ZUBEHOER_Artikelnummer");
                if (!alArtikelnummern.Contains(artikelnummer)) alArtikelnummern.Add(artikelnummer);
                sqlData.Next();
            }
            sqlData.CloseSql();

            /* Lagerbewegungen:
                Verteilung Artikelbestand vom Startlager in andere Lager
                Zugang Artikelbestand im Startlager 
                Entnahme aus dem Lager 
                Umlagerung in ein anderes Lager 
             */
            {
                string artikelnummerKey = "";
                if (Convert.ToInt32(this.optionen["System.Version.Hauptversion"]) < 12)
                {
                    artikelnummerKey = "LAGERP_Artikelnummer";
                    sql.AddSelect("LAGERP", new string[] { "Artikelnummer", "BearbeitetAm" });
                    sql.AddWhere("upper(LAGERP.Code) in ('A','Z','P','R')");
                    sql.AddWhere(string.Format("{0}.BearbeitetAm >='{1}'", "LAGERP", DateToString(this.LetzteUebertragung)));
                }
                else
                {
                    artikelnummerKey = "LAGERPROTOKOLL_Artikelnummer";
                    sql.AddSelect("LAGERPROTOKOLL", new string[] { "Artikelnummer", "AngelegtAm" });
                    sql.AddWhere(string.Format("{0}.AngelegtAm >='{1}'", "LAGERPROTOKOLL", DateToString(this.LetzteUebertragung)));
                }
                strSql = sql.GetSql();
                sqlData = oXFakt.CreateQuery("");
                sqlData.SetSqlText(strSql);
                sqlData.OpenSql();
                while (!Convert.ToBoolean(sqlData.EoF()))
                {
                    artikelnummer = sqlData.GetField(artikelnummerKey);
                    if (!alArtikelnummern.Contains(artikelnummer)) alArtikelnummern.Add(artikelnummer);
                    sqlData.Next();
                }
                sqlData.CloseSql();

                artikelnummerKey = "";
                if (this.versionSL.CompareTo(new System.Version("13.3")) >= 0)
                {
                    artikelnummerKey = "ART_Artikelnummer";
                    sql.AddSelect("JOURNAL", "AngelegtAm");
                    sql.AddSelect("ART", "Artikelnummer");
                    sql.AddJoin("JOURNALLINK", "JOURNALLINK.JournalID=JOURNAL.ID");
                    sql.AddJoin("ART", "ART.ART_ID=JOURNALLINK.SchluesselID");
                    sql.AddWhere("JOURNALLINK.Blobkey='AR'");
                    sql.AddWhere(string.Format("{0}.BearbeitetAm >='{1}'", "JOURNAL", DateToString(this.LetzteUebertragung)));
                }
                else if (this.versionSL.CompareTo(new System.Version("13.0")) >= 0)
                {
                    artikelnummerKey = "JOURNALLINK_Schluessel";
                    sql.AddSelect("JOURNAL", "AngelegtAm");
                    sql.AddSelect("JOURNALLINK", "Schluessel");
                    sql.AddJoin("JOURNALLINK", "JOURNALLINK.JournalID=JOURNAL.ID");
                    sql.AddWhere("Blobkey='AR'");
                    sql.AddWhere(string.Format("{0}.BearbeitetAm >='{1}'", "JOURNAL", DateToString(this.LetzteUebertragung)));
                }
                else
                {
                    artikelnummerKey = "NOTIZ_Artikelnummer";
                    sql.AddSelect("NOTIZ", new string[] { "Blobkey", "BearbeitetAm" });
                    sql.AddFunktion("NOTIZ", "substring(Blobkey,3,len(blobkey)) as NOTIZ_Artikelnummer");
                    sql.AddWhere(string.Format("{0}.BearbeitetAm >='{1}'", "NOTIZ", DateToString(this.LetzteUebertragung)));
                }
                strSql = sql.GetSql();
                try
                {
                    sqlData = oXFakt.CreateQuery("");
                    sqlData.SetSqlText(strSql);
                    sqlData.OpenSql();
                    while (!Convert.ToBoolean(sqlData.EoF()))
                    {
                        artikelnummer = sqlData.GetField(artikelnummerKey);
                        if (!alArtikelnummern.Contains(artikelnummer)) alArtikelnummern.Add(artikelnummer);
                        sqlData.Next();
                    }
                }
                catch (Exception)
                {
                    log.WarnFormat("SQL Abfrage fehlerhaft: {0}", strSql);
                }
                finally
                {
                    sqlData.CloseSql();
                }

                if (alArtikelnummern.Count > 0)
                {
                    strRet = string.Format("ART.Artikelnummer in ({0})", Funktionen.Implode(",", SqlStrings(alArtikelnummern), "'"));
                }
                else
                {
                    //Da nach GetFilter nun auch mit „1=1“ geprüft wird, wird bei  Artikelfilter (OfflineFilter) eine „1=1“ Abfrage zu koinfrontierenden Ergebnissen führen
                    strRet = "1=0";
                }
                return strRet;
            }
        }

        /// <summary>
        /// Gibt alle Kundennummern von geänderten Kunden und Belegen als Where-Bedingung zurück
        /// </summary>
        private string GetKundenLetzteUebertragung()
        {
            Sql sql = new Sql();
            string strSql;

            OleQuery sqlData;
            string strRet = "";
            object fremdschluessel = null;
            ArrayList alFremdschluessel = new ArrayList();

            string[] listTable = new string[] { "KUNDEN" };

            #region Bedingungen die immer hinzugefügt werden
            if (this.LetzteUebertragung == DateTime.MinValue)
            {
                return strRet;
            }
            #endregion

            foreach (string tablename in listTable)
            {
                sql.AddSelect(tablename, new string[] { "Nummer", "BearbeitetAm" });
                sql.AddWhere(string.Format("{0}.BearbeitetAm >='{1}'", tablename, DateToString(this.LetzteUebertragung)));

                strSql = sql.GetSql();
                sqlData = oXFakt.CreateQuery("");
                sqlData.SetSqlText(strSql);
                sqlData.OpenSql();
                while (!Convert.ToBoolean(sqlData.EoF()))
                {
                    fremdschluessel = sqlData.GetField(tablename + "_Nummer");
                    if (!alFremdschluessel.Contains(fremdschluessel)) alFremdschluessel.Add(fremdschluessel);
                    sqlData.Next();
                }
                sqlData.CloseSql();
            }

            #region Belegkopf
            /*
             Übertragung von Belegen
             Änderung von Kunden bzgl. Rabatte etc.
             */
            {
                string tablename = "BELEG";
                sql.AddSelect(tablename, new string[] { "Adressnummer", "BearbeitetAm" });
                sql.AddWhere(string.Format("{0}.BearbeitetAm >='{1}'", tablename, DateToString(this.LetzteUebertragung)));
                if (isSQL)
                {
                    sql.AddWhere("isnull(BELEG.Adressnummer,'')!=''");
                }
                else
                {
                    sql.AddWhere("BELEG.Adressnummer!=''");
                }
                sql.AddWhere(string.Format("BELEG.Belegtyp in ({0})", Funktionen.Implode(",", SqlStrings(Funktionen.SortedList2ArrayList(this.arrBelegarten.GetKeyList())), "'")));

                strSql = sql.GetSql();
                sqlData = oXFakt.CreateQuery("");
                sqlData.SetSqlText(strSql);
                sqlData.OpenSql();
                while (!Convert.ToBoolean(sqlData.EoF()))
                {

                    fremdschluessel = sqlData.GetField(tablename + "_Adressnummer");

                    if (!alFremdschluessel.Contains(fremdschluessel)) alFremdschluessel.Add(fremdschluessel);

                    sqlData.Next();
                }
                sqlData.CloseSql();
            }
            #endregion

            if (alFremdschluessel.Count > 0)
            {
                strRet = string.Format("KUNDEN.Nummer in ({0})", Funktionen.Implode(",", SqlStrings(alFremdschluessel), "'"));
            }
            else
            {
                //Da nach GetFilter nun auch mit „1=1“ geprüft wird, wird bei  Artikelfilter (OfflineFilter) eine „1=1“ Abfrage zu koinfrontierenden Ergebnissen führen
                strRet = "1=0";
            }
            return strRet;
        }
        #endregion Artikel und Kunden-Übermittlungsfilter

        /* Platzhalterfunktionen */
        private string PlatzhalterErsetzen(Match oTreffer)
        {
            string strAktuell = oTreffer.ToString();
            strAktuell = strAktuell.Substring(1, strAktuell.Length - 2);

            if (this.arrPlatzhalter.ContainsKey(strAktuell))
            {
                return arrPlatzhalter[strAktuell].ToString().Replace("'", "''");
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Maskiert einen Wert für die Verwendung innerhalb eines SQL-Strings
        /// </summary>
        private static string SqlString(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Maskiert alle Werte einer Liste für die Verwendung innerhalb von SQL-Strings
        /// </summary>
        private static ArrayList SqlStrings(IEnumerable values)
        {
            ArrayList result = new ArrayList();
            foreach (object value in values) result.Add(SqlString(value));
            return result;
        }

        /// <summary>
        /// Setzt Zahlen auf 2 Nachkommastellen
        /// </summary>
        /// <param name="value">beliebiger Parameter</param>
        /// <returns>value auf 2 Nachkommastellen</returns>
        private object PrepareValue(object value)
        {
            object result = value;

            if (value == null) return "";
            try
            {
                switch (value.GetType().Name)
                {
                    case "DateTime":
                        result = value.ToString();
                        break;
                    case "Double":
                        result = Math.Round(Convert.ToDouble(value), this.nachkommastellen);
                        break;
                }
            }
            catch(Exception ex)
            {
                log.DebugFormat("Fehler in PrepareValue() {0}!", ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Übersetzung eines DateTime in den Parameter für einen SQL-Aufruf bzw. SelectLine-WebService
        /// </summary>
        /// <param name="dt">DateTime</param>
        /// <returns></returns>
        private string DateToString(DateTime dt) 
        {
            // Select is ISO
            if (isSQL)
                return dt.ToString("s");

            // WebService USA
            return dt.ToString(@"MM\/dd\/yyyy hh:mm:ss tt");
        }

        /// <summary>
        /// Sortiert Beleginfos nach Datum 
        /// </summary>
        private class DateTimeAbsteigend : IComparer
        {
            public int Compare(object objA, object objB)
            {
                // tausche zum Test a und b Zb. -1 = aufsteigend / 1 = absteigend
                return DateTime.Compare(Convert.ToDateTime(objB), Convert.ToDateTime(objA));
            }
        }

        /// <summary>
        /// Live-Modus-Rabattstaffel holen
        /// </summary>
        /// <returns></returns>
        public List<Rabattgruppe> GetRabattgruppen()
        {
            OleQuery sqlRabattgruppe = null;
            List<Rabattgruppe> list = new List<Rabattgruppe>();
            Sql sql = new Sql();
            sql.AddSelect("RABGRUP", new string[] { "Rabattgruppe", "Rabattyp", "Nummer", "Preisgruppe", "Mengenrabatt", "Rabatt" , "Rabatt2"});
            sql.AddOrder(new string[] { "RABGRUP.Rabattgruppe", "RABGRUP.Rabattyp" });
            string strSql = sql.GetSql();
            #region Rabattgruppenabfrage aus Selectline starten
            try
            {
                sqlRabattgruppe = oXFakt.CreateQuery("");
                sqlRabattgruppe.SetSqlText(strSql);
                sqlRabattgruppe.OpenSql();
            }
            catch
            {
                log.WarnFormat("SQL Abfrage fehlerhaft: {0}", strSql);
                Fehler = true;
                return null;
            }
            #endregion
            sqlRabattgruppe.First();
            #region Datenfelder
            string rabattgruppe = "";
            while (!Convert.ToBoolean(sqlRabattgruppe.EoF()))
            {

                Rabattgruppe rabgruppe = new Rabattgruppe();
                rabgruppe.Nummer = Convert.ToString(SelectlineGetField(ref sqlRabattgruppe, "RABGRUP", "Rabattgruppe"));
                if (rabattgruppe != rabgruppe.Nummer)
                {
                    rabgruppe.First = 1;
                    rabattgruppe = rabgruppe.Nummer;
                }
                rabgruppe.Prioritaet = Convert.ToString(SelectlineGetField(ref sqlRabattgruppe, "RABGRUP", "Rabattyp"));
                rabgruppe.Preisgruppe = Convert.ToString(SelectlineGetField(ref sqlRabattgruppe, "RABGRUP", "Preisgruppe"));

                rabgruppe.Bedingung = new RabattgruppeBedingung();
                string rabattyp = Convert.ToString(SelectlineGetField(ref sqlRabattgruppe, "RABGRUP", "Rabattyp"));
                switch (rabattyp)
                {
                    case  "1":
                        rabgruppe.Bedingung.Typ = RabattgruppeBedingungTyp.Artikel;
                        break;
                    case "2": // Artikelgruppen
                        rabgruppe.Bedingung.Typ = RabattgruppeBedingungTyp.Artikelgruppe;
                        break;
                    case "3":
                        rabgruppe.Bedingung.Typ = RabattgruppeBedingungTyp.Sonstige;
                        break;
                    case "4": // Beleg
                        rabgruppe.Bedingung.Typ = RabattgruppeBedingungTyp.Beleg;
                        break;
                 }
                rabgruppe.Bedingung.Wert = Convert.ToString(SelectlineGetField(ref sqlRabattgruppe, "RABGRUP", "Nummer"));

                RabattgruppeRabattstufe rabLv1 = new RabattgruppeRabattstufe();
                rabLv1.Prioritaet = 1;

                RabattgruppeRabattstufe rabLv2 = new RabattgruppeRabattstufe();
                rabLv2.Prioritaet = 2;

                
                List<Rabatt> rabatteLv1 = new List<Rabatt>();
                List<Rabatt> rabatteLv2 = new List<Rabatt>();
                string mengenrabatt = Convert.ToString(SelectlineGetField(ref sqlRabattgruppe, "RABGRUP", "Mengenrabatt"));
                double rabatt = Convert.ToDouble(SelectlineGetField(ref sqlRabattgruppe, "RABGRUP", "Rabatt"));
                double rabatt2 = Convert.ToDouble(SelectlineGetField(ref sqlRabattgruppe, "RABGRUP", "Rabatt2"));

                Rabatt rabattlevel = new Rabatt();
                rabattlevel.Typ = RabattTyp.Rel;
                rabattlevel.Menge = 0;
                rabattlevel.Wert = rabatt * -1;
                rabatteLv1.Add(rabattlevel);

                foreach (Rabatt rab in this.GetRabattstaffel(mengenrabatt))
                {
                    rabattlevel = new Rabatt();
                    rabattlevel.Typ = rab.Typ;
                    rabattlevel.Menge = rab.Menge;
                    rabattlevel.Wert = rab.Wert-rabatt;
                    rabatteLv1.Add(rabattlevel);
                }

                if (rabatt2 != 0)
                {
                    rabattlevel = new Rabatt();
                    rabattlevel.Typ = RabattTyp.Rel;
                    rabattlevel.Menge = 0;
                    rabattlevel.Wert = rabatt2 * -1;
                    rabatteLv2.Add(rabattlevel);
                }

                List<RabattgruppeRabattstufe> rabattstufen = new List<RabattgruppeRabattstufe>();
                if (rabatteLv1.Count > 0)
                {
                    rabLv1.Rabatt = rabatteLv1.ToArray();
                    rabattstufen.Add(rabLv1);
                }

                if (rabatteLv2.Count > 0)
                {
                    rabLv2.Rabatt = rabatteLv2.ToArray();
                    rabattstufen.Add(rabLv2);
                }

                rabgruppe.Rabattstufe = rabattstufen.ToArray();

                list.Add(rabgruppe);
                sqlRabattgruppe.Next();
            }
            sqlRabattgruppe.CloseSql();
            #endregion
            return list;
        }


        /// <summary>
        /// Holt andere Felder und fügt diese hinzu
        /// </summary>
        /// <param name="varArtikel"></param>
        private void GetArtikelExterneFelder(ref WelviTix.Daten.Daten varArtikel)
        {

            Daten.Daten externDaten = varArtikel.AddDaten(new Daten.Daten("Extern"));
            DataTable dtZuordnungen = FormMain.getInstance().dtExterneFeldzuordnungenArtikel;

            // Fixe Zuordnungen
            foreach (DataRow dr in dtZuordnungen.Rows)
            {
                string sqlBefehl = Convert.ToString(dr["SqlBefehl"]);
                sqlBefehl = sqlBefehl.Replace("{Artikelnummer}", SqlString(varArtikel.GetAttribut("Nummer")));

                string value = ExecSql(Convert.ToString(dr["FeldSelectLine"]), sqlBefehl);
                externDaten.AddDaten(new WelviTix.Daten.Daten(Convert.ToString(dr["FeldShop"]), value));
            }
        }

        /// <summary>
        /// Holt Dokumente und fügt diese hinzu
        /// </summary>
        /// <param name="varArtikel"></param>
        private void GetArtikelDokumente(ref WelviTix.Daten.Daten varArtikel)
        {
            if (!Convert.ToBoolean(Option.GetOption("DokumenteUebertragen"))) return;

            Sql sql;
            string strSql = "";
            OleQuery sqlData;

            string artikelnummer = varArtikel.GetAttribut("Nummer");

            Daten.Daten dokumente = varArtikel.AddDaten(new Daten.Daten("Dokumente"));
            DataTable dtFilter = FormMain.getInstance().dtDatenfilterDokumente;
            string kategorie;
            string sprache;
            string filter;

            string journalKey = "";
            string dateinameKey = "";

            string binKey = "";

            foreach (DataRow dr in dtFilter.Rows)
            {
                kategorie = Convert.ToString(dr["Kategorie"]);
                sprache = Convert.ToString(dr["Sprache"]);
                filter = Convert.ToString(dr["SqlFilter"]);

                sql = new Sql();
                strSql = "";

                if (this.versionSL.CompareTo(new System.Version("13.3")) >= 0)
                {
                    journalKey = "JOURNAL_Text";
                    dateinameKey = "DOKUMENT_Dateiname";
                    binKey = "DOKUMENT_Dokument";
                    sql.AddSelect("JOURNAL", "Bezeichnung");
                    sql.AddSelect("JOURNAL", "Text");
                    sql.AddSelect("KATEGORIE", "Kategorie");
                    sql.AddSelect("KATEGORIE", "Beschreibung");
                    sql.AddSelect("DOKUMENT", "Dateiname");
                    sql.AddSelect("DOKUMENT", "Dokument");

                    sql.AddJoin("JOURNALLINK", "JOURNALLINK.JournalID=JOURNAL.ID");
                    sql.AddJoin("ART", "ART.ART_ID=JOURNALLINK.SchluesselID");
                    sql.AddJoin("KATEGORIE", "KATEGORIE.ID=JOURNAL.KategorieID");
                    sql.AddJoin("DOKUMENT", "DOKUMENT.JournalID=JOURNAL.ID");

                    sql.AddWhere("JOURNALLINK.Blobkey='AR'");
                    sql.AddWhere("ART.Artikelnummer='" + SqlString(artikelnummer) + "'");
                }
                else if (this.versionSL.CompareTo(new System.Version("13.0")) >= 0)
                {
                    journalKey = "JOURNAL_Text";
                    dateinameKey = "DOKUMENT_Dateiname";
                    binKey = "DOKUMENT_Dokument";

                    sql.AddSelect("JOURNAL", "Bezeichnung");
                    sql.AddSelect("JOURNAL", "Text");
                    sql.AddSelect("KATEGORIE", "Kategorie");
                    sql.AddSelect("KATEGORIE", "Beschreibung");
                    sql.AddSelect("DOKUMENT", "Dateiname");
                    sql.AddSelect("DOKUMENT", "Dokument");

                    sql.AddJoin("JOURNALLINK", "JOURNALLINK.JournalID=JOURNAL.ID");
                    sql.AddJoin("KATEGORIE", "KATEGORIE.ID=JOURNAL.KategorieID");
                    sql.AddJoin("DOKUMENT", "DOKUMENT.JournalID=JOURNAL.ID");

                    sql.AddWhere("Blobkey='AR'");
                    sql.AddWhere("Schluessel='" + SqlString(artikelnummer) + "'");
                }
                else
                {
                    journalKey = "NOTIZ_Text";
                    dateinameKey = "CRM_DOKUMENTE_Dateiname";
                    binKey = "CRM_DOKUMENTE_Dokument";

                    sql.AddSelect("NOTIZ", "Blobkey");
                    sql.AddSelect("NOTIZ", "Text");
                    sql.AddSelect("KATEGORIE", "Kategorie");
                    sql.AddSelect("KATEGORIE", "Beschreibung");
                    sql.AddSelect("CRM_DOKUMENTE", "Dateiname");
                    sql.AddSelect("CRM_DOKUMENTE", "Dokument");

                    sql.AddJoin("KATEGORIE", "KATEGORIE.ID=NOTIZ.KategorieID");
                    sql.AddJoin("CRM_DOKUMENTE", "CRM_DOKUMENTE.NotizID=NOTIZ.ID");
                    sql.AddWhere("Blobkey='AR" + SqlString(artikelnummer) + "'");
                }
                sql.AddWhere(filter);

                try
                {
                    strSql = sql.GetSql();
                    sqlData = oXFakt.CreateQuery("");
                    sqlData.SetSqlText(strSql);
                    sqlData.OpenSql();

                    sqlData.First();
                    if (Convert.ToInt32(sqlData.RecordCount()) == 0)
                    {
                        sqlData.CloseSql();
                        continue;
                    }
                    string dir = "dokumente/";
                    oFtp.CreateDirectory(dir);
                    dir = dir + WelviTix.Konverter.Konverter.maskFileName(artikelnummer) + "/";
                    oFtp.CreateDirectory(dir);
                    dir += (kategorie == "") ? "" : kategorie + "/";
                    oFtp.CreateDirectory(dir);
                    dir += (sprache == "") ? "" : sprache + "/";
                    oFtp.CreateDirectory(dir);

                    while (!Convert.ToBoolean(sqlData.EoF()))
                    {
                        Daten.Daten dokument = dokumente.AddDaten(new Daten.Daten("Dokument"));
                        dokument.AddAttribut("Sprache", sprache);
                        string dateiname = Convert.ToString(sqlData.GetField(dateinameKey));
                        byte[] dokumentBin = GetBinaryData(sqlData.GetField(binKey));

                        dokument.AddDaten(new Daten.Daten("Kategorie", kategorie));
                        dokument.AddDaten(new Daten.Daten("Datei", Path.GetFileName(dateiname)));
                        dokument.AddDaten(new Daten.Daten("Bezeichnung", sqlData.GetField(journalKey)));

                        string ort = this.GetDokumentOrt(dateiname, dokumentBin);
                        if (File.Exists(ort))
                        {
                            log.DebugFormat("Dokument: {0} -> {1}", ort, dir);
                            oFtp.Upload(ort, dir + Path.GetFileName(dateiname));
                        }
                        else
                        {
                            log.WarnFormat("Datei nicht vorhanden: {0}", ort);
                        }
                        sqlData.Next();
                    }
                    sqlData.CloseSql();
                }
                catch(Exception ex)
                {
                    log.WarnFormat("SQL Abfrage fehlerhaft: {0} ({1})", strSql, ex.Message);
                }
            }
        }

        /// <summary>
        /// Datenbankfelder mit Datenbankschema 12.4
        /// </summary>
        /// <param name="tabelle">Tabellenname</param>
        /// <param name="freieFelder">freie Felder (key = Datenbankfeld)</param>
        /// <returns>Liste der freien Felder die anhand der Datenbankstruktur überprüft wird</returns>
        private List<string> GetFreieFelderTabelle(string tabelle, SortedList<string, string> freieFelder)
        {
            List<string> list = new List<string>();

            tabelle = tabelle.ToLower();

            if (!TabelleDatentypen.ContainsKey(tabelle))
            {
                this.ErmittleTabelleDatentypen(tabelle);
            }

            // Ermittlung der freien verfügbaren Felder ok
            foreach (KeyValuePair<string, string> field in freieFelder)
            {
                if (TabelleDatentypen[tabelle].ContainsKey(field.Key.ToLower()))
                {
                    list.Add(field.Key);
                }
            }

            return list;
        }

        private void SetMemoFelder(string tabelle, SortedList<string, string> keyFelder, SortedList datenFelder)
        {
            if (datenFelder == null) return;

            SortedList<string, string> felder = new SortedList<string, string>();

            foreach (DictionaryEntry dt in datenFelder)
            {
                felder.Add(dt.Key.ToString(), dt.Value.ToString());
            }

            this.SetMemoFelder(tabelle, keyFelder, felder);
        }

        /// <summary>
        /// Speichert Objektfelder ( ArtikelExtra oder KundenExtra) ab
        /// </summary>
        /// <param name="tabelle">Name der Extra-Tabelle</param>
        /// <param name="keyFelder">Feldnamen des Schlüssels / Index</param>
        /// <param name="datenFelder">Feldwerte</param>
        private void SetMemoFelder(string tabelle, SortedList<string, string> keyFelder, SortedList<string, string> datenFelder)
        {
            #region Vorabkontrolle, falls Verbindung zur Selectline nicht besteht oder Artikelnummer ungültig ist
            if (versionSL.CompareTo(new System.Version("12.0.2")) < 0)
            {
                // Bis zu dieser Version gab es keine ExtraTabellen
                return;
            }
            #endregion

            List<string> vorhandeneFelder = GetFreieFelderTabelle(tabelle, datenFelder);
            if (vorhandeneFelder.Count == 0)
            {
                return;
            }

            // Felder filtern
            Sql sql = new Sql();
            sql.AddSelect(tabelle, vorhandeneFelder);

            ArrayList arrWhere = new ArrayList();
            foreach (KeyValuePair<string, string> field in keyFelder)
            {
                arrWhere.Add(string.Format("{0}='{1}'", field.Key, SqlString(field.Value)));
            }
            string strWhere = Funktionen.Implode(" and ", arrWhere);

            sql.AddWhere(strWhere);
            string strSql = sql.GetSql();
            OleQuery sqlDaten = oXFakt.CreateQuery("");
            sqlDaten.SetSqlText(strSql);

            int recordCount = 0;
            try
            {
                sqlDaten.OpenSql();
                recordCount = Convert.ToInt32(sqlDaten.RecordCount());
            }
            catch (Exception ex)
            {
                log.WarnFormat("SQL Abfrage fehlerhaft: {0} ({1})", strSql, ex.Message);
            }
            finally
            {
                sqlDaten.CloseSql();
            }

            try
            {
                if (recordCount == 0)
                {
                    strSql = string.Format("insert into {0} ({1}) values({2})", tabelle, Funktionen.Implode(",",Funktionen.SortedList2ArrayList(keyFelder.Keys)), Funktionen.Implode(",", SqlStrings(Funktionen.SortedList2ArrayList(keyFelder.Values)), "'"));
                    sqlDaten.SetSqlText(strSql);
                    sqlDaten.ExecuteSql();
                }

                ArrayList arrValues = new ArrayList();
                foreach (string field in vorhandeneFelder)
                {
                    arrValues.Add(string.Format("{0}='{1}'", field, SqlString(datenFelder[field])));
                }
                strSql = string.Format("update {0} set {1} where {2}", tabelle, Funktionen.Implode(",", arrValues), strWhere);
                sqlDaten.SetSqlText(strSql);
                sqlDaten.ExecuteSql();
            }
            catch (Exception ex)
            {
                log.WarnFormat("SQL Abfrage fehlerhaft: {0} ({1})", strSql, ex.Message);
            }
            finally
            {
                sqlDaten.CloseSql();
            }
        }

        /// <summary>
        /// Holt Objektfelder ( ArtikelExtra oder KundenExtra) und fügt diese in den Daten-Freie-Knoten ein
        /// </summary>
        /// <param name="tabelle">Name der Extra-Tabelle</param>
        /// <param name="where">Bedingung für den Datensatz</param>
        /// <param name="freieFelder">Felder die aus der Extra-Tabelle geholt werden sollen</param>
        /// <param name="varObjekt">Das zu erweiternde Transfer-Objekt</param>
        private void GetMemoFelder(string tabelle, string where, SortedList<string, string> freieFelder, ref WelviTix.Daten.Daten varObjekt)
        {
            #region Vorabkontrolle, falls Verbindung zur Selectline nicht besteht oder Artikelnummer ungültig ist
            if (versionSL.CompareTo(new System.Version("12.0.2")) < 0)
            {
                // Bis zu dieser Version gab es keine ExtraTabellen
                return;
            }
            #endregion

            List<string> vorhandeneFelder = GetFreieFelderTabelle(tabelle, freieFelder);
            if (vorhandeneFelder.Count == 0)
            {
                return;
            }

            // Felder filtern
            Sql sql = new Sql();
            sql.AddSelect(tabelle, vorhandeneFelder);

            sql.AddWhere(where);

            string strSql = sql.GetSql();
            OleQuery sqlDaten = oXFakt.CreateQuery("");
            sqlDaten.SetSqlText(strSql);

            try
            {
                sqlDaten.OpenSql();
                sqlDaten.First();

                GetFreieFelderDaten(tabelle, freieFelder, ref sqlDaten, ref varObjekt);
            }
            catch (Exception ex)
            {
                log.WarnFormat("SQL Abfrage fehlerhaft: {0} ({1})", strSql, ex.Message);
            }
            finally
            {
                sqlDaten.CloseSql();
            }
        }

        private void GetFreieFelderDaten(string tabelle, SortedList<string, string> freieFelder, ref OleQuery sqlDaten, ref WelviTix.Daten.Daten varObjekt)
        {
            tabelle = tabelle.ToLower();
            
            WelviTix.Daten.Daten varFrei;
            if ((varFrei = varObjekt.GetDaten("Freie")) == null)
            {
                varFrei = varObjekt.AddDaten(new WelviTix.Daten.Daten("Freie"));
            }

            foreach (KeyValuePair<string, string> item in freieFelder)
            {
                // Das Schema wurde bei der Überprüfung der freien Felder geprüft
                if (TabelleDatentypen[tabelle].ContainsKey(item.Key.ToLower()))
                {
                    varFrei.AddDaten(new WelviTix.Daten.Daten(item.Value, SelectlineGetField(ref sqlDaten, tabelle, item.Key)));
                }
            }
        }

        private string GetDokumentOrt(string name, byte[] dokument)
        {
            bool fullpath = Path.IsPathRooted(name);
            string ort = "";
            // Without a stored document body, a relative name is resolved in the client's document
            // folder below the data path, and an absolute path is used as it is. A stored body is
            // written to AllgemeinOrdner under the name's file part and that copy is uploaded.
            if (!fullpath && (dokument == null || dokument.Length == 0))
            {
                ort = Option.GetOption("SelectlineDatenpfad", "") + @"\..\System\";
                ort = ort + @"M" + Option.GetOption("SelectlineMandant", "") + @"\Dokument\";
                ort += name;
            }
            else if (fullpath && (dokument == null || dokument.Length == 0))
            {
                ort = name;
            }
            else if (dokument != null && dokument.Length > 0)
            {
                ort = Option.GetOption("AllgemeinOrdner", "") + @"\" + Path.GetFileName(name);
                FileStream fs = new FileStream(ort, FileMode.Create, FileAccess.ReadWrite);
                BinaryWriter bw = new BinaryWriter(fs);
                bw.Write(dokument);
                bw.Close();
            }

            return ort;
        }

        private string ExecSql(string strFeld, string strSql)
        {
            OleQuery sqlData;
            string ret = "";

            try
            {
                sqlData = oXFakt.CreateQuery("");
                sqlData.SetSqlText(strSql);
                sqlData.OpenSql();

                if (Convert.ToInt32(sqlData.RecordCount()) == 0)
                {
                    sqlData.CloseSql();
                    return ret;
                }

                sqlData.First();
                if (!Convert.ToBoolean(sqlData.EoF()))
                {
                    ret = Convert.ToString(sqlData.GetField(strFeld));
                }
                sqlData.CloseSql();
            }
            catch (Exception ex)
            {
                log.WarnFormat("SQL Abfrage fehlerhaft: {0} ({1})", strSql, ex.Message);
                Fehler = true;
            }
            return ret;
        }

        /// <summary>
        /// Datenbank Abfrage
        /// </summary>
        /// <param name="dataset">Ergebnis-Dataset, erhält die Zeilen</param>
        /// <param name="strFelder">Feldnamen, getrennt durch Komma oder Leerzeichen</param>
        /// <param name="strSql">SQL-Abfrage</param>
        public void GetDatenliste(ref WelviTix.Schema.Dataset dataset, string strFelder, string strSql)
        {
            OleQuery sqlData;
            Column[][] data;
            string[] felder = strFelder.Split(fieldSeparators, StringSplitOptions.RemoveEmptyEntries);

            try
            {
                sqlData = oXFakt.CreateQuery("");
                sqlData.SetSqlText(strSql);
                sqlData.OpenSql();
                int recordCount = Convert.ToInt32(sqlData.RecordCount());

                if(recordCount==0)
                {
                    sqlData.CloseSql();
                    return;
                }

                data = new Schema.Column[recordCount][];
                int i = 0;
                sqlData.First();
                while (!Convert.ToBoolean(sqlData.EoF()))
                {
                    List<Column> zeile = new List<Column>();
                    Column c;

                    foreach(string feld in felder)
                    {
                        c = new Column();
                        c.Key = feld;
                        c.Value = Convert.ToString(sqlData.GetField(feld));
                        zeile.Add(c);
                    }
                    data[i] = zeile.ToArray();
                    i++;
                    sqlData.Next();
                }
                sqlData.CloseSql();

                dataset.Rows = data;
            }
            catch(Exception ex)
            {
                log.WarnFormat("SQL Abfrage fehlerhaft: {0} ({1})", strSql, ex.Message);
                Fehler = true;
            }
        }
        #endregion


        /// <summary>
        /// Holt alle vorhandenen Artikel als Dictionary mit allen Standardfeldern
        /// </summary>
        /// <returns>Dictionary mit den Feldern des nächsten SelectLine-Artikels oder null</returns>
        public Dictionary<string, object> GetAllArtikel()
        {
            List<string> felder = new List<string>(new string[] { "Bezeichnung", "Zusatz", "EANNummer", "Matchcode", "Variantenartikel", "Gewicht", "Preisverweis", "Mengenstaffel", "ShopAktiv", "Rabattfaehig", "Preiseinheit", "Stueckliste", "Artikelgruppe" });
            return GetAllArtikel(felder);
        }


        /// <summary>
        /// Holt alle vorhandenen Artikel als Dictionary 
        /// </summary>
        /// <param name="felder">ARTIKEL => Bezeichnung, Zusatz, EANNummer, Matchcode, Variantenartikel, Gewicht, Preisverweis, Mengenstaffel, ShopAktiv, Rabattfaehig, Preiseinheit, Stueckliste, Artikelgruppe, Sonderkennzeichen, Internetartikel,.....</param>
        /// <returns></returns>
        public Dictionary<string, object> GetAllArtikel(List<string> felder)
        {
            #region Abfrage öffnen, falls noch nicht geöffnet
            try
            {
                this.sqlArtikel.Next();
            }
            catch
            {
                Sql sql = new Sql();
                sql.AddSelect("ART", felder);

                if (Convert.ToBoolean(Option.GetOption("SelectlineDatenfilterArtikelShopaktiv", "true")))
                    sql.AddWhere("ART." + this.strWhereShopAktiv);

                sql.AddWhere(Where);
                sql.AddOrder("ART.Artikelnummer");
                string strSql = sql.GetSql();
                #region Artikelabfrage aus Selectline starten
                try
                {
                    this.sqlArtikel = oXFakt.CreateQuery("");
                    this.sqlArtikel.SetSqlText(strSql);
                    this.sqlArtikel.OpenSql();
                    if (Test)
                        log.InfoFormat("SQL Abfrage erfolgreich: {0}", strSql);
                }
                catch
                {
                    log.WarnFormat("SQL Abfrage fehlerhaft: {0}", strSql);
                    Fehler = true;
                }
                #endregion
            }
            #endregion

            if (Convert.ToBoolean(sqlArtikel.EoF()))
            {
                // hat kein Datensatz zurückgegeben
                this.sqlArtikel.CloseSql();
                this.sqlArtikel = null;
                return null;
            }

            #region Artikel
            try
            {
                Dictionary<string, object> Result = new Dictionary<string, object>();
                foreach(string field in felder)
                {
                    Result.Add(field, this.sqlArtikel.GetField("ART_" + field));
                }
                
                return Result;
            }
            catch (Exception ex)
            {
                // bedeutet, es ist ein Problem aufgetreten
                this.sqlArtikel.CloseSql();
                this.sqlArtikel = null;

                throw(new Exception(ex.Message));
            }
            #endregion
        }

        public void UpdateShopgruppen(string artikelnummer, string shopgruppe)
        {
            string strSql = string.Format("update ART set {1}='{2}', GeaendertAm=getdate() where Artikelnummer='{0}'", SqlString(artikelnummer), Option.GetOption("SelectlineShopgruppe"), SqlString(shopgruppe));
            OleQuery sqlData = oXFakt.CreateQuery("");
            sqlData.SetSqlText(strSql);
            sqlData.ExecuteSql();
            sqlData.CloseSql();
        }

        protected object ConvertToColumnType(object input, string table, string column)
        {
            table = table.ToLower();
            column = column.ToLower();

            if (!TabelleDatentypen.ContainsKey(table))
            {
                this.ErmittleTabelleDatentypen(table);
            }
            
            if (!TabelleDatentypen.ContainsKey(table) || !TabelleDatentypen[table].ContainsKey(column))
            {
                return input;
            }

            double testDouble;
            string sqlType = TabelleDatentypen[table][column].ToString();
            switch(sqlType)
            {
                // Zahlen unabhängig von der Spracheinstellung übergeben
                case "int":
                case "smallint":
                case "float":
                    if (Double.TryParse(input.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out testDouble))
                    {
                        return testDouble.ToString(CultureInfo.CurrentCulture);
                    }
                    break;
               
                case "date":
                case "datetime":
                    return Convert.ToDateTime(input);
            }

            return input;
        }
        
    }
}
