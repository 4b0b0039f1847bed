// Stand-in for the Selectline COM server XFakt: a document (BELEG) with its positions (BELEGP).
using System;
using System.Collections.Generic;

namespace XFakt
{
    /// <summary>
    /// Beleg im Speicher. Kopffelder gehen in BELEG, Positionen in BELEGP. Save speichert die
    /// Positionen, berechnet die Summen und schreibt den Kopf.
    /// </summary>
    public class OleBeleg
    {
        private readonly Datenbank db;
        private readonly TabellenInfo tabelle;
        private readonly Dictionary<string, object> kopf = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly List<OlePos> positionen = new List<OlePos>();
        private bool gespeichert;

        /// <summary> Neuer Beleg mit Standardwerten oder vorhandener Beleg aus der Datenbank </summary>
        internal OleBeleg(Datenbank db, string belegtyp, string belegnummer, string waehrung, bool neu)
        {
            this.db = db;
            tabelle = db.TabellePruefen("BELEG");
            Belegtyp = belegtyp;
            Belegnummer = belegnummer;
            if (neu)
            {
                Setze("Belegtyp", belegtyp);
                Setze("Belegnummer", belegnummer);
                Setze("Datum", DateTime.Today);
                Setze("PreisTyp", "N");
                Setze("Waehrungscode", waehrung);
                Setze("Status", 0);
                Setze("Belegrabatt", 0);
                return;
            }
            Dictionary<string, object> zeile = db.Zeile("select * from BELEG where Belegtyp = @p0 and Belegnummer = @p1", belegtyp, belegnummer);
            if (zeile == null) throw db.Fehler("Beleg {0} {1} ist nicht vorhanden", belegtyp, belegnummer);
            foreach (KeyValuePair<string, object> feld in zeile) kopf[feld.Key] = db.Speicherwert(tabelle, feld.Key, feld.Value);
            gespeichert = true;
        }

        internal string Belegtyp { get; private set; }
        internal string Belegnummer { get; private set; }

        internal string Kopf(string feld)
        {
            object wert;
            return kopf.TryGetValue(feld, out wert) ? Datenbank.Text(wert) : "";
        }

        internal bool IstBrutto
        {
            get { return Kopf("PreisTyp") == "B"; }
        }

        private void Setze(string feld, object wert)
        {
            string spalte = db.SpaltePruefen(tabelle, feld);
            kopf[spalte] = db.Speicherwert(tabelle, spalte, wert);
        }

        public object GetField(string feld)
        {
            object wert;
            return kopf.TryGetValue(db.SpaltePruefen(tabelle, feld), out wert) ? wert : DBNull.Value;
        }

        public void PutField(string feld, object wert) => Setze(feld, wert);

        /// <summary> Übernimmt Adresse und Konditionen des Kunden aus KUNDEN </summary>
        public void SetAdresse(string kundennummer)
        {
            Dictionary<string, object> kunde = db.Zeile("select * from KUNDEN where Nummer = @p0", kundennummer);
            if (kunde == null) throw db.Fehler("Kunde '{0}' ist nicht vorhanden", kundennummer);
            Setze("Adressnummer", kunde["Nummer"]);
            foreach (string feld in new[] { "Anrede", "Vorname", "Name", "Firma", "Zusatz", "Strasse", "Plz", "Ort", "Land", "EMail", "Preisgruppe", "Rabattgruppe", "Zahlungsbedingung" })
            {
                if (kunde.ContainsKey(feld) && tabelle.Spalte(feld) != null) Setze(feld, kunde[feld]);
            }
            if (Datenbank.Text(kunde["Preistyp"]) != "") Setze("PreisTyp", kunde["Preistyp"]);
            string anzeige = Datenbank.Text(kunde["Firma"]);
            if (anzeige == "") anzeige = (Datenbank.Text(kunde["Vorname"]) + " " + Datenbank.Text(kunde["Name"])).Trim();
            Setze("Anzeigename", anzeige);
        }

        public void SetWaehrung(string waehrung) => Setze("Waehrungscode", waehrung);

        public void SetIhrAuftrag(string ihrAuftrag) => Setze("IhrAuftrag", ihrAuftrag);

        public void SetIhrAuftragVom(DateTime datum) => Setze("IhrAuftragVom", datum);

        public void SetZahlungsbedingung(string zahlungsbedingung) => Setze("Zahlungsbedingung", zahlungsbedingung);

        /// <summary> Preisgruppe 0 ist der Listenpreis </summary>
        public void SetPreisgruppe(string preisgruppe) => Setze("Preisgruppe", preisgruppe);

        /// <summary> N netto, B brutto </summary>
        public void SetPreistyp(string preistyp) => Setze("PreisTyp", preistyp);

        public void SetRabattGruppe(string rabattgruppe) => Setze("Rabattgruppe", rabattgruppe);

        public void SetBelegRabatt(double rabatt) => Setze("Belegrabatt", rabatt);

        public void SetLiefertermin(DateTime termin) => Setze("Liefertermin", termin);

        public void AddKopftextLine(string zeile) => Setze("Kopftext", Kopf("Kopftext") == "" ? zeile : Kopf("Kopftext") + "\r\n" + zeile);

        public void AddFusstextLine(string zeile) => Setze("Fusstext", Kopf("Fusstext") == "" ? zeile : Kopf("Fusstext") + "\r\n" + zeile);

        /// <summary> Neue Position mit der nächsten Positionsnummer; typ wird der Zeilentyp </summary>
        public OlePos CreatePos(string typ)
        {
            int nummer = (int)db.NaechsteNummer("select Posnummer from BELEGP where Belegtyp = @p0 and Belegnummer = @p1", 1, Belegtyp, Belegnummer);
            foreach (OlePos p in positionen) nummer = Math.Max(nummer, p.Posnummer + 1);
            OlePos pos = new OlePos(db, this, typ, nummer);
            positionen.Add(pos);
            return pos;
        }

        /// <summary> Speichert Positionen und Kopf, die Summen kommen aus allen Positionen in BELEGP </summary>
        public void Save()
        {
            foreach (OlePos p in positionen) p.Speichern();

            string[] namen;
            double netto = 0, brutto = 0, gewicht = 0;
            foreach (object[] z in db.Abfrage("select Netto, Gesamtpreis, Steuerprozent, Gewicht from BELEGP where Belegtyp = @p0 and Belegnummer = @p1", out namen, Belegtyp, Belegnummer))
            {
                double n = Datenbank.D(z[0]);
                netto += n;
                brutto += IstBrutto ? Datenbank.D(z[1]) : Math.Round(n * (1 + Datenbank.D(z[2]) / 100), 2, MidpointRounding.AwayFromZero);
                gewicht += Datenbank.D(z[3]);
            }
            netto = Math.Round(netto, 2);
            brutto = Math.Round(brutto, 2);
            foreach (string feld in new[] { "Netto", "EuroNetto", "FremdwaehrungNetto", "Erloes", "ErloesEuro" }) Setze(feld, netto);
            foreach (string feld in new[] { "Brutto", "EuroBrutto", "FremdwaehrungBrutto" }) Setze(feld, brutto);
            foreach (string feld in new[] { "Steuer", "EuroSteuer", "FremdwaehrungSteuer" }) Setze(feld, Math.Round(brutto - netto, 2));
            Setze("Gewicht", gewicht);
            Setze("BearbeitetAm", DateTime.Now);

            if (gespeichert)
            {
                db.Aendern(tabelle, kopf, "Belegtyp = {0} and Belegnummer = {1}", Belegtyp, Belegnummer);
            }
            else
            {
                db.Einfuegen(tabelle, kopf);
                gespeichert = true;
            }
        }
    }
}
