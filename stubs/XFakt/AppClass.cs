// Stand-in for the Selectline COM server XFakt: the application object (XFakt.App).
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace XFakt
{
    /// <summary>
    /// Anwendungsobjekt. Die Daten des Mandanten liegen in der SQLite-Datei aus der
    /// Umgebungsvariablen XFAKT_DATENBANK; fehlt sie, wird sie aus schema.sql angelegt.
    /// </summary>
    public class AppClass
    {
        /// <summary> Tabellennamen der Tabellenobjekte </summary>
        private static readonly Dictionary<string, string> Tabellen = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "KU", "KUNDEN" }, { "AD", "ADRESS" }
        };

        private readonly Datenbank db;
        private readonly Dictionary<string, string> optionen = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string benutzer = "";
        private string mandant = "";

        public AppClass()
        {
            db = new Datenbank();
            mandant = Datenbank.Text(db.Wert("select Mandant from MANDANT order by ifnull(Aktiv, 0) desc, Mandant limit 1"));
        }

        public bool ApplicationReady() => true;

        /// <summary> Meldet den Benutzer an; Kennwörter werden nicht geprüft </summary>
        public void Login(string kuerzel, string passwort) => benutzer = kuerzel ?? "";

        /// <summary> Optionen als Zeilen "Name;Wert" für diese Sitzung setzen </summary>
        public void SetzeOptionen(string optionen)
        {
            foreach (string zeile in Regex.Split(optionen ?? "", "[\r\n]+"))
            {
                int i = zeile.IndexOf(';');
                if (i > 0) this.optionen[zeile.Substring(0, i)] = zeile.Substring(i + 1);
            }
        }

        /// <summary>
        /// Liest Optionen: die Namen kommen zeilenweise und werden durch Zeilen "Name;Wert"
        /// ersetzt. Werte kommen aus der Sitzung oder aus der Tabelle OPTIONEN.
        /// </summary>
        public void LiesOptionen(ref string optionen)
        {
            StringBuilder antwort = new StringBuilder();
            foreach (string zeile in Regex.Split(optionen ?? "", "[\r\n]+"))
            {
                string name = zeile.Trim();
                if (name == "") continue;
                string wert;
                if (!this.optionen.TryGetValue(name, out wert)) wert = Datenbank.Text(db.Wert("select Wert from OPTIONEN where Name = @p0", name));
                antwort.Append(name).Append(';').Append(wert).Append("\r\n");
            }
            optionen = antwort.ToString();
        }

        /// <summary> Feld des Mandanten aus der Tabelle MANDANT, z.B. WAEHRUNG </summary>
        public object GetMandField(string feld)
        {
            string spalte = db.SpaltePruefen(db.TabellePruefen("MANDANT"), feld);
            Dictionary<string, object> zeile = db.Zeile("select * from MANDANT where Mandant = @p0", mandant);
            if (zeile == null) throw db.Fehler("Kein Mandant gewählt");
            return zeile[spalte];
        }

        /// <summary>
        /// Wählt den Mandanten. Ist er nicht vorhanden oder leer, wird mit auswahl 1 oder ohne
        /// Namen der erste aktive Mandant genommen, sonst ist es ein Fehler.
        /// </summary>
        public void GetMandant(string mandant, int auswahl)
        {
            object gefunden = db.Wert("select Mandant from MANDANT where Mandant = @p0", (mandant ?? "").Trim());
            if (gefunden == null && (auswahl == 1 || string.IsNullOrWhiteSpace(mandant)))
                gefunden = db.Wert("select Mandant from MANDANT where ifnull(Aktiv, 0) = 1 order by Mandant limit 1");
            if (gefunden == null) throw db.Fehler("Mandant '{0}' ist nicht vorhanden", mandant);
            this.mandant = Datenbank.Text(gefunden);
        }

        public string Mandant() => mandant;

        public string Benutzer() => benutzer;

        public OleQuery CreateQuery(string sqlText) => new OleQuery(db, sqlText);

        /// <summary> Tabellenobjekt; KU ist KUNDEN, AD ist ADRESS, sonst der Tabellenname </summary>
        public OleTable CreateTable(string tabelle) => new OleTable(db, db.TabellePruefen(TabellenName(tabelle)));

        public Lager CreateLager() => new Lager(db);

        /// <summary> Sichtbare Belegtypen aus BELARTEN, sortiert nach Nummer </summary>
        public BelegTypen GetBelegTypen()
        {
            string[] namen;
            List<BelegTyp> liste = new List<BelegTyp>();
            foreach (object[] z in db.Abfrage("select AdressBlobKey, BelegAuswer, Belegtyp, Bezeichnung, EA, Umsatz from BELARTEN where ifnull(Belegtyp, '') <> '' and ifnull(Versteckt, 0) = 0 order by Nummer", out namen))
            {
                BelegTypDaten typ = new BelegTypDaten();
                typ.AdressBK = Datenbank.Text(z[0]);
                typ.AuswertKennzeichen = Datenbank.Text(z[1]);
                typ.BelegTyp = Datenbank.Text(z[2]);
                typ.Beschreibung = Datenbank.Text(z[3]);
                typ.EAFaktor = (int)Datenbank.D(z[4]);
                typ.UmsatzKennzeichen = (int)Datenbank.D(z[5]);
                liste.Add(typ);
            }
            return new BelegTypen(liste);
        }

        /// <summary>
        /// Neuer Beleg. Ohne Nummer vergibt der Server die nächste freie Nummer des Belegtyps.
        /// Der Beleg steht erst nach Save in der Datenbank.
        /// </summary>
        public OleBeleg NeuerBelegAuto(string belegtyp, string belegnummer)
        {
            if (db.Wert("select 1 from BELARTEN where Belegtyp = @p0", belegtyp) == null) throw db.Fehler("Belegtyp '{0}' ist nicht vorhanden", belegtyp);
            if (string.IsNullOrWhiteSpace(belegnummer))
            {
                belegnummer = db.NaechsteNummer("select Belegnummer from BELEG where Belegtyp = @p0", 100001, belegtyp).ToString();
            }
            else if (db.Wert("select 1 from BELEG where Belegtyp = @p0 and Belegnummer = @p1", belegtyp, belegnummer) != null)
            {
                throw db.Fehler("Beleg {0} {1} ist bereits vorhanden", belegtyp, belegnummer);
            }
            return new OleBeleg(db, belegtyp, belegnummer.Trim(), Datenbank.Text(GetMandField("Waehrung")), true);
        }

        public OleBeleg EditBeleg(string belegtyp, string belegnummer) => new OleBeleg(db, belegtyp, belegnummer, "", false);

        /// <summary> Löscht Kopf, Positionen, Extrafelder und Pakete eines Belegs </summary>
        public void DeleteBeleg(string belegtyp, string belegnummer)
        {
            if (db.Wert("select 1 from BELEG where Belegtyp = @p0 and Belegnummer = @p1", belegtyp, belegnummer) == null) throw db.Fehler("Beleg {0} {1} ist nicht vorhanden", belegtyp, belegnummer);
            foreach (string tabelle in new[] { "BELEGP_EXTRA", "BELEGP", "BELEG_EXTRA", "PAKET", "BELEG" })
            {
                db.Ausfuehren("delete from " + tabelle + " where Belegtyp = @p0 and Belegnummer = @p1", belegtyp, belegnummer);
            }
        }

        /// <summary>
        /// Legt einen Datensatz an (KU: Kunde). Ist nummer leer, vergibt der Server die nächste
        /// freie Nummer und gibt sie zurück. felder und werte sind gleich lange Listen.
        /// </summary>
        public void DatensatzAnlegen(string tabelle, ref string nummer, string[] felder, string[] werte)
        {
            TabellenInfo t = db.TabellePruefen(TabellenName(tabelle));
            felder = felder ?? new string[0];
            werte = werte ?? new string[0];
            if (t.Schluessel == null || felder.Length != werte.Length) throw db.Fehler("Datensatz in {0} kann nicht angelegt werden", t.Name);
            Dictionary<string, object> daten = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (!string.IsNullOrWhiteSpace(nummer)) daten[t.Schluessel] = db.Speicherwert(t, t.Schluessel, nummer.Trim());
            for (int i = 0; i < felder.Length; i++)
            {
                string spalte = db.SpaltePruefen(t, felder[i]);
                daten[spalte] = db.Speicherwert(t, spalte, werte[i]);
            }
            long zeile = db.Einfuegen(t, daten);
            nummer = Datenbank.Text(db.Wert(string.Format("select \"{0}\" from \"{1}\" where rowid = @p0", t.Schluessel, t.Name), zeile));
        }

        /// <summary> Bestand über alle Lager; ohne inklReserviert abzüglich der Reservierungen </summary>
        public object ArtikelBestand(string artikelnummer, bool inklReserviert)
        {
            return Datenbank.D(db.Wert("select sum(Bestand) - case when @p1 = 1 then 0 else ifnull(sum(Reserviert), 0) end from LAGERBESTAND where Artikelnummer = @p0",
                artikelnummer, inklReserviert));
        }

        /// <summary> Listenpreis (netto) aus der Kalkulation des Artikels </summary>
        public double Listenpreis(string artikelnummer)
        {
            if (db.Wert("select 1 from ART where Artikelnummer = @p0", artikelnummer) == null) throw db.Fehler("Artikel '{0}' ist nicht vorhanden", artikelnummer);
            return db.Listenpreis(artikelnummer);
        }

        public OleFehler LetzterFehler() => new OleFehler(db.LetzteMeldung);

        private static string TabellenName(string tabelle)
        {
            string name;
            return Tabellen.TryGetValue((tabelle ?? "").Trim(), out name) ? name : tabelle;
        }
    }
}
