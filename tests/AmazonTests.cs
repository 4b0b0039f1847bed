/*
 * Tests the Amazon channel against a local server. Each test gets a fresh folder with orders and
 * feeds subfolders, can write an order report into orders, and passes both folders to
 * Umgebung.ServerStarten. The tests then either run Program.Uebertragen with channel arguments or
 * call AmazonKonverter directly. They check the resulting Selectline rows through Umgebung.Wert,
 * read the one feed file of each type from the feeds folder, and match log lines captured by
 * Protokoll. Every option, argument list or culture a test changes is put back in a finally block,
 * so a failing assertion does not leak state into later tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using WelviTix.Daten;
using WelviTix.Konverter;
using Xunit;

namespace WelviTix.Tests
{
    public class AmazonTests
    {
        // the sample order report, with an order number of its own
        private static readonly string Beispiel = File.ReadAllText(Path.Combine(Umgebung.Projekt, "stubs", "amazon", "orders", "order-1.xml"))
            .Replace("302-1234567-7654321", "302-7000006-0000001");

        /// <summary> A stand-in with this order report (when given); returns its feeds folder. </summary>
        private static string Starten(string bericht)
        {
            // A new GUID-named folder on every call keeps reports and feeds of different tests
            // apart. Feed depends on this: it calls Single, which fails as soon as a feeds folder
            // holds two files of one type.
            string ordner = Path.Combine(Umgebung.Ordner, "mws-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(ordner, "orders"));
            Directory.CreateDirectory(Path.Combine(ordner, "feeds"));
            // With null, no order file is written and the orders folder stays empty, for tests
            // that only check feeds or an error.
            if (bericht != null)
                File.WriteAllText(Path.Combine(ordner, "orders", "order-1.xml"), bericht);
            Umgebung.ServerStarten(Path.Combine(ordner, "feeds"), Path.Combine(ordner, "orders"));
            return Path.Combine(ordner, "feeds");
        }

        /// <summary> Runs the action and gives the messages it logged. </summary>
        private static List<string> Protokoll(Action aktion)
        {
            // Logging goes through the root logger of the default log4net repository, cast to
            // Hierarchy to reach Root, so every logger that inherits from root also feeds the
            // memory appender.
            Hierarchy hierarchie = (Hierarchy)log4net.LogManager.GetRepository();
            MemoryAppender speicher = new MemoryAppender();
            log4net.Core.Level stufe = hierarchie.Root.Level;
            hierarchie.Root.AddAppender(speicher);
            // Info is forced as the threshold so the "Messages processed" lines are captured
            // whatever level the configuration sets; Debug events are still dropped.
            hierarchie.Root.Level = log4net.Core.Level.Info;
            hierarchie.Configured = true;
            try
            {
                aktion();
            }
            finally
            {
                // Appender and level are restored even when the action throws; the exception then
                // propagates and no events are returned.
                hierarchie.Root.RemoveAppender(speicher);
                hierarchie.Root.Level = stufe;
            }
            // Each entry is "LEVEL message", for example "INFO Messages processed: 1", which the
            // tests match exactly or by prefix.
            return speicher.GetEvents().Select(e => e.Level + " " + e.RenderedMessage).ToList();
        }

        private static string Feed(string feeds, string typ)
        {
            // typ may appear anywhere in the file name. Single throws when no file or more than
            // one file matches, so each feed type has to be written exactly once per test folder.
            return File.ReadAllText(Directory.GetFiles(feeds, "*" + typ + "*").Single());
        }

        [Fact]
        public void AmazonKanalImportiertBestellungSendetFeedsUndProtokolliertBerichte()
        {
            string feeds = Starten(Beispiel);
            Umgebung.Argumente("-channel", "amazon", "-init");
            try
            {
                bool ok = false;
                // The result is captured inside the lambda because Protokoll takes only an Action.
                List<string> protokoll = Protokoll(() => ok = Program.Uebertragen());

                Assert.True(ok);
                // The document number is found through the Amazon order number stored in
                // IhrAuftrag, and the queries below build on it.
                string nummer = Convert.ToString(Umgebung.Wert("select Belegnummer from BELEG where IhrAuftrag='302-7000006-0000001'"));
                Assert.Equal("Hauptstrasse 1", Umgebung.Wert("select Strasse from BELEG where Belegnummer='" + nummer + "'"));
                Assert.Equal("0711 123456", Umgebung.Wert("select LText1 from BELEG where Belegnummer='" + nummer + "'"));
                // The address row of the document is keyed by Adresstyp "QB" followed by the
                // document number.
                Assert.Equal("Firma Beispiel GmbH", Umgebung.Wert("select Zusatz from ADRESS where Adresstyp='QB" + nummer + "'"));
                // 39.98 is twice the item price of 19.99 that the third test asserts, compared to
                // 2 decimal places.
                Assert.Equal(39.98, Convert.ToDouble(Umgebung.Wert("select Gesamtpreis from BELEGP where Belegnummer='" + nummer + "' and Artikelnummer='1000'")), 2);
                Assert.Equal(4.9, Convert.ToDouble(Umgebung.Wert("select Einzelpreis from BELEGP where Belegnummer='" + nummer + "' and Artikelnummer='9999'")), 2);

                Assert.Contains("<Value>4012345000017</Value>", Feed(feeds, "PRODUCT_DATA"));
                Assert.Contains("<StandardPrice currency=\"EUR\">14.90</StandardPrice>", Feed(feeds, "PRICING"));
                Assert.Contains("<Quantity>27</Quantity>", Feed(feeds, "INVENTORY"));
                // One "Messages processed" line is expected for each of the three feeds.
                Assert.Equal(3, protokoll.Count(m => m.StartsWith("INFO Messages processed")));

                // A second run over the same report must not import the order again, so the count
                // stays 1. The expected value is written as 1L because Assert.Equal compares it
                // with the boxed query result and needs a 64-bit integer to match.
                Assert.True(Program.Uebertragen());
                Assert.Equal(1L, Umgebung.Wert("select count(*) as Anzahl from BELEG where IhrAuftrag='302-7000006-0000001'"));
            }
            finally
            {
                // Calling Argumente with no values resets the arguments, so later tests do not run
                // with the Amazon channel or -init.
                Umgebung.Argumente();
            }
        }

        [Fact]
        public void FalscherAmazonSchluesselEndetMitFehlerOhneLetzteUebertragung()
        {
            // An empty orders folder is enough here, because the run is expected to fail on the
            // key before any order matters.
            Starten(null);
            string schluessel = Option.GetOption("AmazonSecretKey");
            string letzte = Option.GetOption("LetzteUebertragung");
            Option.SetOption("AmazonSecretKey", "falsch");
            Umgebung.Argumente("-channel", "amazon", "-init");
            try
            {
                Assert.False(Program.Uebertragen());
                // After a failed run LetzteUebertragung must be unchanged, so the next run covers
                // the same period again.
                Assert.Equal(letzte, Option.GetOption("LetzteUebertragung"));
            }
            finally
            {
                Option.SetOption("AmazonSecretKey", schluessel);
                Umgebung.Argumente();
            }
        }

        [Fact]
        public void AmazonBelegOhneRechnungsadresseNimmtLieferadresseUndSummiertVersand()
        {
            // billing data without address, a second item with shipping 2.10
            string item = Beispiel.Substring(Beispiel.IndexOf("<Item>"), Beispiel.IndexOf("</Item>") + 7 - Beispiel.IndexOf("<Item>"));
            int rechnung = Beispiel.IndexOf("<Address>");
            // The first Address element and its 10-character closing tag are removed. Replace acts
            // on every "</Item>", so a report with one item gains exactly one copy, with SKU 2000
            // and shipping 2.10 instead of 4.90.
            string bericht = Beispiel.Remove(rechnung, Beispiel.IndexOf("</Address>") + 10 - rechnung)
                .Replace("</Item>", "</Item>" + item.Replace("<SKU>1000", "<SKU>2000").Replace("4.90", "2.10"));
            Starten(bericht);
            string gruppe = Option.GetOption("SelectlinePreisgruppe");
            Option.SetOption("SelectlinePreisgruppe", "L");
            try
            {
                AmazonKonverter amazon = new AmazonKonverter();
                amazon.Amazon = new Amazon.Amazon();
                Beleg beleg = amazon.Beleg().Single();

                Assert.Equal("L", beleg.Preisgruppe);
                // Without billing data the delivery address becomes the R address, and no separate
                // L address remains.
                Assert.Null(beleg.GetAdresse("L"));
                Adresse adresse = beleg.GetAdresse("R");
                Assert.Equal("Max Mustermann", adresse.Inhalt["Name"]);
                Assert.Equal("Firma Beispiel GmbH", adresse.Inhalt["Zusatz"]);
                Assert.Equal("Bahnhofstrasse 5", adresse.Inhalt["Strasse"]);
                Assert.Equal("max.mustermann@marketplace.amazon.de", beleg.GetDaten("Frei").Inhalt["EMail"]);
                Assert.Equal(19.99m, ((Position)beleg.Positionen[0]).Inhalt["Preis"]);
                Position versand = (Position)beleg.Positionen[2];
                Assert.Equal("9999", versand.Inhalt["Nummer"]);
                // The shipping position 9999 follows the two items at index 2 and sums the
                // shipping of both: 4.90 + 2.10 = 7.00.
                Assert.Equal(7.0, (double)versand.Inhalt["Preis"], 2);
            }
            finally
            {
                Option.SetOption("SelectlinePreisgruppe", gruppe);
            }
        }

        /// <summary>
        /// Builds an article tree: a Nummer attribute, ProduktId, Steuer, a fixed Menge of 5 and a
        /// Text in the given language. When preis is not null it also gets a Preis element with
        /// Kennung G1, Brutto true and the value; a null preis leaves the article without any price
        /// element.
        /// </summary>
        private static Daten.Daten Artikel(string nummer, string produktId, double steuer, object preis, string sprache = "de")
        {
            Daten.Daten artikel = new Daten.Daten("Artikel");
            artikel.AddAttribut("Nummer", nummer);
            artikel.AddDaten(new Daten.Daten("ProduktId", produktId));
            artikel.AddDaten(new Daten.Daten("Steuer", steuer));
            artikel.AddDaten(new Daten.Daten("Menge", 5));
            artikel.AddDaten("Text").AddAttribut("Sprache", sprache);
            if (preis != null)
            {
                Daten.Daten varPreis = artikel.AddDaten("Preis");
                varPreis.AddAttribut("Kennung", "G1");
                varPreis.AddAttribut("Brutto", true);
                varPreis.AddDaten(new Daten.Daten("Wert", preis));
            }
            return artikel;
        }

        [Fact]
        public void AmazonFeedsUeberspringenArtikelOhneProduktIdUndSendenBruttopreise()
        {
            string feeds = Starten(null);
            CultureInfo kultur = Thread.CurrentThread.CurrentCulture;
            // on a German system, as the program runs at the user's
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                AmazonKonverter amazon = new AmazonKonverter();
                amazon.Amazon = new Amazon.Amazon();
                List<string> protokoll = Protokoll(() =>
                {
                    // A-1 has no German text
                    amazon.Artikel(new List<Daten.Daten> { Artikel("A-1", "4000000000001", 19.0, 12.521, "en"), Artikel("A-2", "", 7.0, null) });
                    amazon.Report();
                });

                string produkte = Feed(feeds, "PRODUCT_DATA");
                Assert.Contains("<SKU>A-1</SKU>", produkte);
                Assert.DoesNotContain("<SKU>A-2</SKU>", produkte);
                Assert.Contains("WARN Produkt Id fehlt (A-2)", protokoll);
                Assert.Contains("<StandardPrice currency=\"EUR\">14.90</StandardPrice>", Feed(feeds, "PRICING"));
                Assert.Contains("<Quantity>5</Quantity>", Feed(feeds, "INVENTORY"));
                // the article without price group goes out with 0, which the report counts as error
                Assert.Equal(new[] { "INFO Messages processed: 1", "INFO Messages processed: 2", "INFO Messages processed: 2" },
                    protokoll.Where(m => m.StartsWith("INFO Messages processed")));
                Assert.Contains("ERROR Messages with error: 1", protokoll);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = kultur;
            }
        }
    }
}
