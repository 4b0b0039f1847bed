// Stand-in for the Selectline COM server XFakt: a position of a document (BELEGP).
using System;
using System.Collections.Generic;

namespace XFakt
{
    /// <summary>
    /// Belegposition. Gesamtpreis = Menge / Preiseinheit * Einzelpreis * (1 + Rabatt/100) *
    /// (1 + Rabatt2/100); Rabatte sind negativ für einen Nachlass. Ein gesetzter Gesamtpreis
    /// bleibt fest, dann wird der Einzelpreis daraus berechnet.
    /// </summary>
    public class OlePos
    {
        private readonly Datenbank db;
        private readonly OleBeleg beleg;
        private readonly TabellenInfo tabelle;
        private readonly Dictionary<string, object> werte = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, object> extra = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private bool gespeichert;
        private bool gesamtFest;
        private double einzelgewicht;
        private double kalkpreis;

        internal OlePos(Datenbank db, OleBeleg beleg, string typ, int posnummer)
        {
            this.db = db;
            this.beleg = beleg;
            tabelle = db.TabellePruefen("BELEGP");
            Posnummer = posnummer;
            Setze("Kennung", Guid.NewGuid().ToString().ToUpperInvariant());
            Setze("Belegtyp", beleg.Belegtyp);
            Setze("Belegnummer", beleg.Belegnummer);
            Setze("Posnummer", posnummer);
            Setze("Zeilentyp", typ);
            foreach (string feld in new[] { "Menge", "Eingabemenge", "Preiseinheit", "Rabattfaehig", "Skontofaehig" }) Setze(feld, 1);
            foreach (string feld in new[] { "Einzelpreis", "Rabatt", "Rabatt2", "Steuerprozent", "Status" }) Setze(feld, 0);
            Berechnen();
        }

        internal int Posnummer { get; private set; }

        private void Setze(string feld, object wert)
        {
            string spalte = db.SpaltePruefen(tabelle, feld);
            werte[spalte] = db.Speicherwert(tabelle, spalte, wert);
        }

        private double D(string feld)
        {
            object wert;
            return werte.TryGetValue(feld, out wert) ? Datenbank.D(wert) : 0;
        }

        private string T(string feld)
        {
            object wert;
            return werte.TryGetValue(feld, out wert) ? Datenbank.Text(wert) : "";
        }

        #region Eigenschaften
        public string Bezeichnung => T("Bezeichnung");

        /// <summary> Langtext der Position (BELEGP.Postext) </summary>
        public string Langtext
        {
            get { return T("Postext"); }
            set { Setze("Postext", value); }
        }

        public double Rabatt2
        {
            get { return D("Rabatt2"); }
            set { Setze("Rabatt2", value); Berechnen(); }
        }

        public DateTime Termin
        {
            get { return T("Termin") == "" ? DateTime.MinValue : Datenbank.Datum(T("Termin")); }
            set { Setze("Termin", value); }
        }

        /// <summary> Kalkulationspreis des Artikels in Mandantenwährung </summary>
        public double KalkpreisEuro => kalkpreis;
        #endregion

        /// <summary>
        /// Übernimmt Texte, Einheit, Steuer und Preis des Artikels. Der Preis ist der Kundenpreis,
        /// sonst der Preis der Preisgruppe des Belegs, sonst der Listenpreis, umgerechnet in den
        /// Preistyp des Belegs. Ein Preisverweis holt die Preise vom verwiesenen Artikel.
        /// </summary>
        public void SetArtikel(string artikelnummer)
        {
            Dictionary<string, object> art = db.Zeile("select * from ART where Artikelnummer = @p0", artikelnummer);
            if (art == null) throw db.Fehler("Artikel '{0}' ist nicht vorhanden", artikelnummer);
            foreach (string feld in new[] { "Artikelnummer", "Bezeichnung", "Zusatz", "Mengeneinheit", "Rabattfaehig" }) Setze(feld, art[feld]);
            Setze("Preiseinheit", Datenbank.D(art["Preiseinheit"]) > 0 ? art["Preiseinheit"] : 1);
            einzelgewicht = Datenbank.D(art["Gewicht"]);
            double steuer = db.Steuersatz(art["SSVerkauf"], DateTime.Today);
            Setze("Steuerprozent", steuer);

            string preisArtikel = Datenbank.Text(art["Preisverweis"]) != "" ? Datenbank.Text(art["Preisverweis"]) : artikelnummer;
            Setze("Einzelpreis", Verkaufspreis(preisArtikel, steuer));
            kalkpreis = Datenbank.D(db.Kalkpreis(preisArtikel, 100));
            gesamtFest = false;
            Berechnen();
        }

        private double Verkaufspreis(string artikelnummer, double steuer)
        {
            const string gueltig = " and ifnull(Menge, 0) = 0 and ifnull(Waehrung, '') in ('', @p3) and (VonDatum is null or VonDatum <= @p2) and (BisDatum is null or substr(BisDatum, 1, 10) >= substr(@p2, 1, 10)) order by VonDatum desc limit 1";
            string preisgruppe = beleg.Kopf("Preisgruppe");
            Dictionary<string, object> preis = null;
            if (beleg.Kopf("Adressnummer") != "")
                preis = db.Zeile("select Preis, Steuertyp from ARPREIS where Artikelnummer = @p0 and Preistyp = 'K' and TypNummer = @p1" + gueltig, artikelnummer, beleg.Kopf("Adressnummer"), DateTime.Now, beleg.Kopf("Waehrungscode"));
            if (preis == null && preisgruppe != "" && preisgruppe != "0")
                preis = db.Zeile("select Preis, Steuertyp from ARPREIS where Artikelnummer = @p0 and Preistyp = 'G' and TypNummer = @p1" + gueltig, artikelnummer, preisgruppe, DateTime.Now, beleg.Kopf("Waehrungscode"));

            double wert = db.Listenpreis(artikelnummer);
            bool brutto = false;
            if (preis != null && !(preis["Preis"] is DBNull))
            {
                wert = Datenbank.D(preis["Preis"]);
                brutto = Datenbank.Text(preis["Steuertyp"]) == "B";
            }
            if (brutto && !beleg.IstBrutto) wert = wert / (1 + steuer / 100);
            if (!brutto && beleg.IstBrutto) wert = wert * (1 + steuer / 100);
            return Math.Round(wert, 4, MidpointRounding.AwayFromZero);
        }

        public void SetBezeichnung(string bezeichnung) => Setze("Bezeichnung", bezeichnung);

        public void SetZusatz(string zusatz) => Setze("Zusatz", zusatz);

        /// <summary> Menge als Text, Dezimalkomma erlaubt, z.B. "2,5" </summary>
        public void SetEingabeMenge(string menge)
        {
            Setze("Eingabemenge", menge);
            Setze("Menge", werte["Eingabemenge"]);
            Setze("UebernahmeOffen", werte["Eingabemenge"]);
            Berechnen();
        }

        public void SetEinzelPreis(double preis)
        {
            Setze("Einzelpreis", preis);
            gesamtFest = false;
            Berechnen();
        }

        public void SetRabatt(double rabatt)
        {
            Setze("Rabatt", rabatt);
            Berechnen();
        }

        public void SetGesamtPreis(double preis)
        {
            Setze("Gesamtpreis", preis);
            gesamtFest = true;
            Berechnen();
        }

        public void SetMengenEinheit(string einheit) => Setze("Mengeneinheit", einheit);

        public void SetPreisEinheit(double preiseinheit)
        {
            Setze("Preiseinheit", preiseinheit > 0 ? preiseinheit : 1);
            Berechnen();
        }

        /// <summary> Freies Feld der Position, z.B. Frei1, Frei2, FreiDatum, FreiZahl </summary>
        public void SetFreiesFeld(string feld, object wert) => Setze(feld, wert);

        /// <summary> Extrafeld der Position in BELEGP_EXTRA </summary>
        public void PutExtraField(string feld, object wert)
        {
            TabellenInfo t = db.TabellePruefen("BELEGP_EXTRA");
            string spalte = db.SpaltePruefen(t, feld);
            extra[spalte] = db.Speicherwert(t, spalte, wert);
        }

        public void Save(int modus) => Speichern();

        internal void Speichern()
        {
            string kennung = T("Kennung");
            if (gespeichert)
            {
                db.Aendern(tabelle, werte, "Kennung = {0}", kennung);
            }
            else
            {
                db.Einfuegen(tabelle, werte);
                gespeichert = true;
            }
            if (extra.Count == 0) return;

            TabellenInfo t = db.TabellePruefen("BELEGP_EXTRA");
            Dictionary<string, object> w = new Dictionary<string, object>(extra, StringComparer.OrdinalIgnoreCase);
            w["Kennung"] = kennung;
            w["Belegtyp"] = beleg.Belegtyp;
            w["Belegnummer"] = beleg.Belegnummer;
            if (db.Wert("select 1 from BELEGP_EXTRA where Kennung = @p0", kennung) == null)
                db.Einfuegen(t, w);
            else
                db.Aendern(t, w, "Kennung = {0}", kennung);
        }

        private void Berechnen()
        {
            double menge = D("Menge");
            double preiseinheit = D("Preiseinheit") > 0 ? D("Preiseinheit") : 1;
            double faktor = menge / preiseinheit * (1 + D("Rabatt") / 100) * (1 + D("Rabatt2") / 100);
            if (!gesamtFest)
                Setze("Gesamtpreis", Math.Round(D("Einzelpreis") * faktor, 2, MidpointRounding.AwayFromZero));
            else if (faktor != 0)
                Setze("Einzelpreis", Math.Round(D("Gesamtpreis") / faktor, 4, MidpointRounding.AwayFromZero));

            double netto = D("Gesamtpreis");
            if (beleg.IstBrutto) netto = Math.Round(netto / (1 + D("Steuerprozent") / 100), 2, MidpointRounding.AwayFromZero);
            foreach (string feld in new[] { "Netto", "NettoEuro", "RNetto", "RNettoEuro" }) Setze(feld, netto);
            Setze("Preismenge", menge);
            Setze("Gewicht", Math.Round(einzelgewicht * menge, 3));
        }
    }
}
