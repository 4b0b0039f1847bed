/*
 * Tests the article export. Helpers insert T3-* articles straight into ART, ARKALK and ARPREIS,
 * and Lesen reads them back through Selectline.GetArtikel as a transfer does, limited by Where to
 * T3-%. The tests cover the files written to the FTP folder, price calculation, stock per store
 * type, incremental selection by change date, and variant links. xUnit creates a class instance
 * for each test, so the fields capture LetzteUebertragung and the article filter before every
 * test. Dispose then deletes the T3- rows and restores those options along with the sample rows
 * the first test changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using WelviTix.Prozess;
using Xunit;
using Artikel = WelviTix.Daten.Daten;

namespace WelviTix.Tests
{
    public class ArtikelexportTests : IDisposable
    {
        /// <summary>
        /// Alt dates every inserted row. Neu lies after the 2030-01-01 threshold and before the
        /// 2031-01-01 threshold of the incremental test.
        /// </summary>
        private const string Alt = "'2024-01-01T00:00:00'";
        private const string Neu = "'2030-06-01T00:00:00'";
        private readonly string letzte = Option.GetOption("LetzteUebertragung");
        private readonly string filter = Option.GetOption("SelectlineDatenfilterArtikel");

        [Fact]
        public void TransferSchreibtJeShopaktivemArtikelEineDateiUndNachPreisaenderungNurDiesen()
        {
            string ftp = Umgebung.FtpStarten();
            // Leftover article files are deleted first, so the next listing shows only files from
            // this run.
            Dateien(ftp);
            // A stored document whose name is an absolute path is written to Ablage by its file name.
            Umgebung.Sql("update DOKUMENT set Dateiname='/fremd/Datenblatt_1000.pdf' where JournalID=1");
            Umgebung.Argumente("-init");
            Assert.True(Program.Uebertragen());

            // Four files are expected: articles 1000 and 2000 and the two variants of 1001, sorted
            // by name.
            Assert.Equal(new[] { "artikel_1000.xml.gz", "artikel_1001-BLAU.xml.gz", "artikel_1001-ROT.xml.gz", "artikel_2000.xml.gz" }, Dateien(ftp));
            Assert.True(File.Exists(ftp + "/dokumente/1000/Datenblatt/de/Datenblatt_1000.pdf"));
            XElement root;
            using (Stream datei = new GZipStream(File.OpenRead(Path.Combine(Umgebung.Ablage, "artikel_1000.xml.gz")), CompressionMode.Decompress))
                root = XElement.Load(datei);
            XElement artikel = root.Element("Sortiment").Element("Artikel");
            Assert.Equal(new[] { "artikel", "1" }, new[] { (string)root.Attribute("Typ"), (string)root.Element("Sortiment").Attribute("Nummer") });
            // Gruppe lists the article's groups separated by commas.
            Assert.Equal("11,2000", (string)artikel.Attribute("Gruppe"));
            Assert.Equal("Coffee mug", artikel.Elements("Text").Single(t => (string)t.Attribute("Sprache") == "en").Element("Bezeichnung").Value);
            Assert.Equal(new[] { "19", "27", "Steinzeug" }, new[] { artikel.Element("Steuer").Value, artikel.Element("Menge").Value, artikel.Element("Freie").Element("Material").Value });
            Assert.NotEqual("", artikel.Element("Bild").Value);

            // getdate() becomes the current local time, so only article 2000 counts as changed.
            // The following run without -init therefore writes just its file.
            Umgebung.Sql("update ARPREIS set Preis=5.9, GeaendertAm=getdate() where Artikelnummer='2000' and TypNummer='1'");
            Umgebung.Argumente();
            Assert.True(Program.Uebertragen());
            Assert.Equal(new[] { "artikel_2000.xml.gz" }, Dateien(ftp));
        }

        [Fact]
        public void DefekterArtikelfilterEndetMitFehlerOhneLetzteUebertragung()
        {
            Option.SetOption("SelectlineDatenfilterArtikel", "ART.GibtEsNicht=1");
            // Main returns 1 when the transfer fails on the broken filter column.
            Assert.Equal(1, Program.Main(new[] { "-transfer", "-init", "-settings", Umgebung.Einstellungen }));
            Assert.Equal(letzte, Option.GetOption("LetzteUebertragung"));
        }

        /// <summary>
        /// The G1 values are net prices whose gross at 19 % comes out at 2 decimals: 18.0756302521
        /// × 1.19 = 21.51, 24.8991596639 × 1.19 = 29.63, 17.5462184874 × 1.19 = 20.88.
        /// </summary>
        [Theory]
        [InlineData(0, 18.07563025210084, 22.39)]
        [InlineData(1, 24.899159663865547, 20.1)]
        [InlineData(2, 17.54621848739496, 19.95)]
        public void KalkulationsschemaBerechnetGruppenpreiseJePreistypGerundet(int preistyp, double g1, double g2)
        {
            // KP = 10 * 150 % = 15, LP = 15 * 200 % = 30, Kalkulationswerte 17 und 33, Rundung auf 2 Stellen, G1 brutto
            Anlegen("T3-KALK");
            Umgebung.Sql("update ARKALK set Kalkschema='T3S' where Artikelnummer='T3-KALK'");
            // Only the price type differs between the theory rows; every other value of the T3S
            // schema is fixed.
            Umgebung.Sql("insert into KALKULAT values ('T3S', 'Test', 50, 0, 100, 0, 100, 'A', " + preistyp + ", 17, 33, null, null, null, null, null, null, null)");
            Artikel artikel = Lesen().Single();
            Assert.Equal(30, Wert(artikel, "L"));
            Assert.Equal(g1, Wert(artikel, "G1"), 9);
            Assert.Equal(g2, Wert(artikel, "G2"), 9);
        }

        [Fact]
        public void PreiseManuellAusArtikelkalkulationUndInFremdwaehrung()
        {
            Anlegen("T3-MAN", "Mengenstaffel", "'STAFFEL1'");
            Preis("T3-MAN", "'G', '1', 10, 10.71, 0, 'B', 'EUR'");
            Preis("T3-MAN", "'G', '1', 0, 11.9, 0, 'N', 'CHF'");
            Preis("T3-MAN", "'A', '', 0, 20, 0, 'N', 'EUR'");
            // Customer 10002's price ends on 1899-12-30, which comes out as an empty BisDatum.
            // Customer 10001's price ended in 2020 and is not exported, which is why the K price
            // lookup below finds exactly one row.
            Preis("T3-MAN", "'K', '10002', 0, 8, 0, 'N', 'EUR'", "'1899-12-30T00:00:00'");
            Preis("T3-MAN", "'K', '10001', 0, 7, 0, 'N', 'EUR'", "'2020-01-01T00:00:00'");
            Anlegen("T3-ART");
            Umgebung.Sql("update ARKALK set AutoPreisTyp=2, RundungTyp=100 where Artikelnummer='T3-ART'");
            Preis("T3-ART", "'G', '2', 0, 0, 33.333, 'N', 'EUR'");

            List<Artikel> liste = Lesen();
            // liste[1] is T3-MAN; the assertions rely on T3-ART being read first. Single fails
            // unless exactly one price matches both the Kennung and the currency.
            Func<string, string, Artikel> preis = (kennung, waehrung) => liste[1].Elemente.Single(d => d.Name == "Preis" && d.GetAttribut("Kennung") == kennung && d.GetWert("Waehrung") == waehrung);
            // The stored gross prices come out net with Brutto still True: 11.90 / 1.19 = 10 for
            // the base price and 10.71 / 1.19 = 9 for the tier from quantity 10.
            Assert.Equal(new[] { "10", "True" }, new[] { preis("G1", "EUR").GetWert("Wert"), preis("G1", "EUR").GetAttribut("Brutto") });
            Artikel staffel = preis("G1", "EUR").GetDaten("Staffel");
            Assert.Equal(new[] { "10", "9" }, new[] { staffel.GetWert("Menge"), staffel.GetWert("Wert") });
            Assert.Equal("5", preis("G1", "EUR").GetDaten("Rabatt").GetWert("Rel"));
            Assert.Equal("10", preis("G1", "CHF").GetWert("Wert"));
            Assert.Equal("20", preis("A", "EUR").GetWert("Wert"));
            Assert.Equal(new[] { "10002", "" }, new[] { preis("K", "EUR").GetAttribut("Nummer"), preis("K", "EUR").GetWert("BisDatum") });
            Assert.Equal(13.33, Wert(liste[0], "G2"), 9);
        }

        /// <summary>
        /// Store 1 holds 20 with 5 and store 9 holds 3 with 0. gesamt gives 20 + 3 = 23, sperrlager
        /// 23 − 3 = 20, reserve 23 − 5 = 18, sperrlager_reserve 20 − 5 = 15, and store 9 alone
        /// gives 3.
        /// </summary>
        [Theory]
        [InlineData("gesamt", "", 23)]
        [InlineData("sperrlager", "", 20)]
        [InlineData("reserve", "", 18)]
        [InlineData("sperrlager_reserve", "", 15)]
        [InlineData("gesamt", "9", 3)]
        public void MengeJeLagerartOderLager(string lagerart, string lager, double menge)
        {
            Anlegen("T3-LAGER");
            Umgebung.Sql("insert into LAGERBESTAND values ('T3-LAGER', '1', 20, 5), ('T3-LAGER', '9', 3, 0)");
            Option.SetOption("SelectlineLagerart", lagerart);
            Option.SetOption("SelectlineLager", lager);
            Assert.Equal(menge, Convert.ToDouble(Lesen().Single().GetWert("Menge")));
        }

        [Fact]
        public void InkrementellNurArtikelMitAenderungSeitLetzterUebertragung()
        {
            // Eight articles with ART_ID 9301–9308, all dated Alt. I1 to I7 each get exactly one
            // newer change below, so only the untouched I8 must be missing from the incremental
            // read.
            for (int i = 1; i <= 8; i++)
                Anlegen("T3-I" + i, "ART_ID", (9300 + i).ToString());
            Umgebung.Sql("update ART set GeaendertAm=" + Neu + " where Artikelnummer='T3-I1'");
            Umgebung.Sql("update ARKALK set GeaendertAm=" + Neu + " where Artikelnummer='T3-I2'");
            Umgebung.Sql("update ARPREIS set GeaendertAm=" + Neu + " where Artikelnummer='T3-I3'");
            // I4 and I5 have no change of their own; they are selected only through the price
            // reference and the accessory link to the changed I1.
            Umgebung.Sql("update ART set Preisverweis='T3-I1' where Artikelnummer='T3-I4'");
            Umgebung.Sql("insert into ZUBEHOER values ('T3-I5', 'T3-I1', 1)");
            Umgebung.Sql("insert into LAGERPROTOKOLL values ('T3-I6', '1', 1, " + Neu + ")");
            Umgebung.Sql("insert into JOURNAL values (9307, 9, 'Notiz', 'Notiz', " + Neu + ", " + Neu + ")");
            Umgebung.Sql("insert into JOURNALLINK values (9307, 'AR', 9307, 'T3-I7')");
            // Image keys are "AR" followed by the article number. I1's image is unchanged since
            // Alt, which gives a null Bild; I2's image, changed at Neu, is sent.
            Umgebung.Sql("insert into BILD values ('ART3-I1', 1, X'0102', " + Alt + ", " + Alt + "), ('ART3-I2', 1, X'0304', " + Alt + ", " + Neu + ")");

            Option.SetOption("LetzteUebertragung", "2030-01-01T00:00:00");
            List<Artikel> liste = Lesen(false);
            Assert.Equal(new[] { "T3-I1", "T3-I2", "T3-I3", "T3-I4", "T3-I5", "T3-I6", "T3-I7" }, liste.Select(a => a.GetAttribut("Nummer")).ToArray());
            Assert.Null(liste[0].GetDaten("Bild").Wert);
            Assert.Equal("AwQ=", liste[1].GetDaten("Bild").Wert);

            Option.SetOption("LetzteUebertragung", "2031-01-01T00:00:00");
            // With the threshold after every Neu date, nothing counts as changed.
            Assert.Empty(Lesen(false));
        }

        [Fact]
        public void VarianteVerweistAufErsteNichtGeloeschteVariante()
        {
            foreach (string v in new[] { "A", "B", "C" })
            {
                Anlegen("T3-V" + v, "Variantenartikel", "'T3V'");
                Umgebung.Sql("insert into ARTVARI values ('T3-V" + v + "', 'V', 1, 11)");
            }
            // VA inactive makes it the deleted variant, so VB is the first one that is not deleted
            // and VB and VC point to it, while VB itself gets an empty Variante.
            Umgebung.Sql("update ART set Inaktiv=1 where Artikelnummer='T3-VA'");

            List<Artikel> liste = Lesen();
            Assert.Equal(new[] { "1", "0", "0" }, liste.Select(a => a.GetAttribut("Loeschen")).ToArray());
            Assert.Equal(new[] { "", "T3-VB" }, new[] { liste[1].GetAttribut("Variante"), liste[2].GetAttribut("Variante") });
            Assert.Equal("{\"Variantengruppe\":[\"T3-VA\",\"T3-VB\",\"T3-VC\"]}", liste[2].GetWert("Variantengruppe"));
            Assert.Equal("Rot", liste[2].GetDaten("Merkmal", "Sprache", "en").Wert);

            Option.SetOption("SelectlineLoeschkennzeichenArtikelUmkehren", "true");
            // With the flag reversed, VA counts as not deleted and becomes the variant the others
            // point to.
            liste = Lesen();
            Assert.Equal(new[] { "0", "1", "1" }, liste.Select(a => a.GetAttribut("Loeschen")).ToArray());
            Assert.Equal(new[] { "", "T3-VA", "T3-VA" }, liste.Select(a => a.GetAttribut("Variante")).ToArray());
        }

        /// <summary> A shop-active article with tax 19 %, a manual calculation and the gross price 11.90 of group 1. </summary>
        private static void Anlegen(string nummer, string spalte = "Zusatz", string wert = "null")
        {
            // spalte and wert let a caller fill one extra ART column, by default Zusatz with null;
            // wert is inserted as SQL text, so strings need their own quotes.
            Umgebung.Sql(string.Format("insert into ART (Artikelnummer, Bezeichnung, SSVerkauf, ShopAktiv, GeaendertAm, {1}) values ('{0}', 'Test', 1, 1, {2}, {3})", nummer, spalte, Alt, wert));
            Umgebung.Sql(string.Format("insert into ARKALK values ('{0}', null, 'E', 10, 10, 10, 10, 10, 0, 0, 0, 0, null, 10, -1, 0, {1})", nummer, Alt));
            Preis(nummer, "'G', '1', 0, 11.9, 0, 'B', 'EUR'");
        }

        /// <summary> A price row from 2024-01-01: Preistyp, TypNummer, Menge, Preis, Kalkulationswert, Steuertyp, Waehrung. </summary>
        private static void Preis(string nummer, string werte, string bis = "null")
        {
            // {3} appears twice and fills both VonDatum and GeaendertAm with Alt.
            Umgebung.Sql(string.Format("insert into ARPREIS (Artikelnummer, Preistyp, TypNummer, Menge, Preis, Kalkulationswert, Steuertyp, Waehrung, BisDatum, VonDatum, GeaendertAm) values ('{0}', {1}, {2}, {3}, {3})", nummer, werte, bis, Alt));
        }

        /// <summary> The test articles T3-* through GetArtikel, as a transfer reads them. </summary>
        private static List<Artikel> Lesen(bool init = true)
        {
            // Each call sets the arguments again, so Lesen(false) reads incrementally from
            // LetzteUebertragung.
            Umgebung.Argumente(init ? new[] { "-init" } : new string[0]);
            Selectline sl = Program.Verbinden();
            sl.Where = "ART.Artikelnummer like 'T3-%'";
            List<Artikel> liste = new List<Artikel>();
            Artikel artikel;
            // GetArtikel returns null after the last article.
            while ((artikel = sl.GetArtikel()) != null)
                liste.Add(artikel);
            return liste;
        }

        private static double Wert(Artikel artikel, string kennung)
        {
            return Convert.ToDouble(artikel.GetDaten("Preis", "Kennung", kennung).GetWert("Wert"));
        }

        /// <summary> The article files on the FTP server, which are then removed. </summary>
        private static string[] Dateien(string ftp)
        {
            string[] dateien = Directory.GetFiles(ftp, "artikel_*");
            Array.ForEach(dateien, File.Delete);
            // Names are sorted so the comparison does not depend on the order of the directory
            // listing.
            return dateien.Select(Path.GetFileName).OrderBy(d => d).ToArray();
        }

        /// <summary> Removes the test rows and restores the sample price and the options that the tests change. </summary>
        public void Dispose()
        {
            foreach (string tabelle in new[] { "ART", "ARKALK", "ARPREIS", "ARTVARI", "ZUBEHOER", "LAGERBESTAND", "LAGERPROTOKOLL" })
                Umgebung.Sql("delete from " + tabelle + " where Artikelnummer like 'T3-%'");
            Umgebung.Sql("delete from BILD where Blobkey like 'ART3-%'");
            Umgebung.Sql("delete from KALKULAT where Nummer='T3S'");
            Umgebung.Sql("delete from JOURNAL where ID=9307");
            Umgebung.Sql("delete from JOURNALLINK where JournalID=9307");
            // These two updates restore the sample rows that the first test changes: the document
            // file name, and the price of 2000 that it raised to 5.9.
            Umgebung.Sql("update DOKUMENT set Dateiname='Datenblatt_1000.pdf' where JournalID=1");
            Umgebung.Sql("update ARPREIS set Preis=4.5 where Artikelnummer='2000' and TypNummer='1' and Menge=0");
            Option.SetOption("FtpServer", "");
            Option.SetOption("LetzteUebertragung", letzte);
            Option.SetOption("SelectlineDatenfilterArtikel", filter);
            Option.SetOption("SelectlineLagerart", "gesamt");
            Option.SetOption("SelectlineLager", "");
            Option.SetOption("SelectlineLoeschkennzeichenArtikelUmkehren", "false");
        }
    }
}
