/*
 * Tests the order import end to end by writing order XML and checking the rows that result through
 * SQL read back with Umgebung.Wert. Some tests drop files into Umgebung.Ablage and run
 * Program.Uebertragen. Others parse a file with the Xml converter and pass the result straight to
 * AddBeleg through Importieren. Options and command-line arguments are global state, so every test
 * that changes one restores it in a finally block. Log output is captured by attaching a
 * MemoryAppender to the root logger, and the appender is removed again afterwards.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using WelviTix.Konverter;
using WelviTix.Prozess;
using Xunit;

namespace WelviTix.Tests
{
    public class BelegTests
    {
        /// <summary>
        /// Folder used by Importieren and kept apart from Umgebung.Ablage, which the transfer tests
        /// fill with their own files.
        /// </summary>
        private static readonly string Ordner = Path.Combine(Umgebung.Ordner, "belege");
        /// <summary>
        /// One article position (article 2000, quantity 1) that serves as the default positions and
        /// as a known-good line added to orders that otherwise fail.
        /// </summary>
        private const string Position = "<Position Typ=\"A\"><Nummer>2000</Nummer><Menge>1</Menge></Position>";

        /// <summary>
        /// Builds a minimal order: a billing address (Typ R) carrying the email and a delivery
        /// address (Typ L) at Packstation 7. The mehr part is inserted before the positions so that
        /// header extras such as Zahlung and DatenFrei precede them.
        /// </summary>
        private static string Bestellung(string id, string email, string positionen = Position, string mehr = "")
        {
            return "<ElnoRex><Beleg Id=\"" + id + "\" Datum=\"2024-06-01\" Waehrung=\"EUR\">" +
                "<Adresse Typ=\"R\"><Name>Test</Name><Strasse>Testweg 1</Strasse><EMail>" + email + "</EMail></Adresse>" +
                "<Adresse Typ=\"L\"><Name>Test</Name><Strasse>Packstation 7</Strasse></Adresse>" +
                mehr + positionen + "</Beleg></ElnoRex>";
        }

        /// <summary> Reads the order as the transfer does and imports it; gives its number. </summary>
        private static string Importieren(string xml)
        {
            Directory.CreateDirectory(Ordner);
            // Every call writes the same file name, so each import reads only the latest order.
            File.WriteAllText(Path.Combine(Ordner, "beleg.xml"), xml);
            Selectline sl = Program.Verbinden();
            // Uses the same Xml converter as the transfer, but the file stays where it is and is
            // not moved or deleted by the test.
            Daten.Beleg beleg = new Xml { Ablage = Ordner, Datei = "beleg.xml" }.Beleg();
            // The document type comes from the BelegBelegtyp option, not from the file.
            beleg.Typ = Option.GetOption("BelegBelegtyp");
            Assert.True(sl.AddBeleg(beleg));
            // Nummer is read only after AddBeleg, since it holds the number given during import,
            // such as T300a for a repeated Id.
            return beleg.Nummer;
        }

        /// <summary>
        /// Convert.ToString turns a null or DBNull result into an empty string, so a missing
        /// customer on a header compares equal to "".
        /// </summary>
        private static string Wert(string sql) => Convert.ToString(Umgebung.Wert(sql));

        private static string Kunde(string nr) => Wert("select Adressnummer from BELEG where Belegnummer = '" + nr + "'");

        /// <summary>
        /// The log4net repository of the assembly that holds Selectline, cast to Hierarchy so that
        /// appenders can be added to its root logger.
        /// </summary>
        private static Hierarchy Log => (Hierarchy)LogManager.GetRepository(typeof(Selectline).Assembly);

        private static MemoryAppender Mitschneiden()
        {
            MemoryAppender appender = new MemoryAppender();
            Log.Root.AddAppender(appender);
            // Marks the repository as configured because the appender is attached directly rather
            // than through a configurator.
            Log.Configured = true;
            return appender;
        }

        private static string Meldungen(MemoryAppender appender)
        {
            // Renders each event as "LEVEL message" on its own line, so tests can search for text
            // such as "WARN Artikel nicht vorhanden: 4711".
            return string.Join("\n", appender.GetEvents().Select(e => e.Level + " " + e.RenderedMessage));
        }

        [Fact]
        public void TransferImportiertBelegdateiMitPositionenUndLieferadresse()
        {
            // The file name follows the beleg_*.xml pattern of the drop folder that the transfer
            // reads.
            string datei = Path.Combine(Umgebung.Ablage, "beleg_T100.xml");
            File.WriteAllText(datei, Bestellung("T100", "erika@example.com",
                "<Position Typ=\"A\"><Nummer>1000</Nummer><Menge>2.5</Menge><Bezeichnung>Becher groß</Bezeichnung><Preis>14.9</Preis><Rabatt>10</Rabatt><Rabatt2>5</Rabatt2></Position>" +
                "<PositionFrei><Frei1>Geschenk</Frei1><Hinweis>einpacken</Hinweis></PositionFrei>" + Position,
                "<Zahlung Typ=\"30T\"></Zahlung><DatenFrei><Kopftext>Danke</Kopftext><Liefertermin>2024-06-10</Liefertermin><LText1>Express</LText1><Shopname>Testshop</Shopname></DatenFrei>"));
            // An -init run; it also writes the customer export file kunde_10001.xml.gz that is
            // checked at the end.
            Umgebung.Argumente("-init");

            Assert.True(Program.Uebertragen());

            // After a successful import the file is removed from the drop folder.
            Assert.False(File.Exists(datei));
            string nr = Wert("select Belegnummer from BELEG where IhrAuftrag = 'T100'");
            Assert.Equal("10001", Kunde(nr));
            // Joins seven header columns with '|' so one query checks them all: Zahlung Typ
            // becomes Zahlungsbedingung, DatenFrei supplies LText1, Kopftext and Liefertermin, and
            // the order Datum becomes IhrAuftragVom.
            Assert.Equal("Testweg 1|Shop|30T|Express|Danke|2024-06-10T00:00:00|2024-06-01T00:00:00",
                Wert("select Strasse || '|' || UnserZeichen || '|' || Zahlungsbedingung || '|' || LText1 || '|' || Kopftext || '|' || Liefertermin || '|' || IhrAuftragVom as x from BELEG where Belegnummer = '" + nr + "'"));
            Assert.Equal("Testshop", Wert("select Shopname from BELEG_EXTRA where Belegnummer = '" + nr + "'"));
            // The delivery address is stored in ADRESS with Adresstyp "QB" plus the document
            // number, for example QB100001.
            Assert.Equal("Packstation 7", Wert("select Strasse from ADRESS where Adresstyp = 'QB" + nr + "'"));
            // Two rows, because PositionFrei adds no position of its own: its Frei1 lands on
            // position 1 in BELEGP and its Hinweis in BELEGP_EXTRA.
            Assert.Equal("2", Wert("select count(*) as n from BELEGP where Belegnummer = '" + nr + "'"));
            string pos = "from BELEGP where Belegnummer = '" + nr + "' and Posnummer = 1";
            // Discounts 10 and 5 from the file are stored negated as -10.0 and -5.0, while
            // quantity 2.5 and price 14.9 keep their decimals.
            Assert.Equal("1000|Becher groß|2.5|14.9|-10.0|-5.0|Geschenk",
                Wert("select Artikelnummer || '|' || Bezeichnung || '|' || Menge || '|' || Einzelpreis || '|' || Rabatt || '|' || Rabatt2 || '|' || Frei1 as x " + pos));
            Assert.Equal("einpacken", Wert("select Hinweis from BELEGP_EXTRA where Kennung = (select Kennung " + pos + ")"));
            // The same run exports the customer, and the new document shows up in the JSON inside
            // the decompressed file.
            using (GZipStream gz = new GZipStream(File.OpenRead(Path.Combine(Umgebung.Ablage, "kunde_10001.xml.gz")), CompressionMode.Decompress))
                Assert.Contains("\"IhrAuftrag\":\"T100\"", new StreamReader(gz).ReadToEnd());
        }

        [Fact]
        public void UnlesbareBelegdateiWirdGemeldetUndDieAnderenImportiert()
        {
            string kaputt = Path.Combine(Umgebung.Ablage, "beleg_A.xml");
            // A truncated XML that cannot be parsed.
            File.WriteAllText(kaputt, "<Beleg Id=");
            File.WriteAllText(Path.Combine(Umgebung.Ablage, "beleg_B_T600.xml"), Bestellung("T600", "erika@example.com"));
            MemoryAppender log = Mitschneiden();
            // No arguments, so this is a plain run without -init.
            Umgebung.Argumente();
            try
            {
                // The broken file makes the run report failure, but the other file in the same
                // folder is still imported.
                Assert.False(Program.Uebertragen());
                Assert.Contains("beleg_A.xml", Meldungen(log));
                Assert.Equal("1", Wert("select count(*) as n from BELEG where IhrAuftrag = 'T600'"));
            }
            finally
            {
                Log.Root.RemoveAppender(log);
                // File.Delete does not throw when the file is already gone, so cleanup works
                // whether or not the run removed it.
                File.Delete(kaputt);
            }
        }

        /// <summary>
        /// Cases: an email of exactly one customer gives 10002. A shared email with
        /// BelegFehlerKunde 10001 gives 10001. A shared email with UNBEKANNT gives an empty
        /// customer and a warning. An unknown email gives null, meaning a new customer is expected.
        /// </summary>
        [Theory]
        [InlineData("einkauf@beispiel.example", "", "10002")]
        [InlineData("doppelt@example.com", "10001", "10001")]
        [InlineData("doppelt@example.com", "UNBEKANNT", "")]
        [InlineData("niemand@example.com", "", null)]
        public void KundeWirdErkanntErsetztOderAngelegt(string email, string fehlerKunde, string erwartet)
        {
            Umgebung.Sql("insert into KUNDEN (Nummer, Name, EMail) values ('00D1', 'Doppelt', 'doppelt@example.com'), ('00D2', 'Doppelt', 'doppelt@example.com')");
            string vorher = Option.GetOption("BelegFehlerKunde");
            // In the shared-email cases this option decides the customer on the header; it is set
            // empty where it must play no part.
            Option.SetOption("BelegFehlerKunde", fehlerKunde);
            MemoryAppender log = Mitschneiden();
            try
            {
                string nr = Importieren(Bestellung("T200", email));
                string kunde = Kunde(nr);
                if (erwartet != null)
                {
                    Assert.Equal(erwartet, kunde);
                    // The warning about 'UNBEKANNT' is expected exactly when the expected customer
                    // is empty, which is only the third case.
                    Assert.Equal(erwartet == "", Meldungen(log).Contains("WARN Kundennummer 'UNBEKANNT'"));
                    return;
                }
                // The new customer must be the one found by its email, with the billing street in
                // KUNDEN and the delivery address in ADRESS under "KUL" plus the customer number.
                Assert.Equal(kunde, Wert("select Nummer from KUNDEN where EMail = 'niemand@example.com'"));
                Assert.Equal("Testweg 1", Wert("select Strasse from KUNDEN where Nummer = '" + kunde + "'"));
                Assert.Equal("Packstation 7", Wert("select Strasse from ADRESS where Adresstyp = 'KUL" + kunde + "'"));
                // Removes the new customer so the next run of this case creates one again instead
                // of finding it.
                Umgebung.Sql("delete from KUNDEN where Nummer = '" + kunde + "'; delete from ADRESS where Adresstyp = 'KUL" + kunde + "'");
            }
            finally
            {
                Log.Root.RemoveAppender(log);
                Option.SetOption("BelegFehlerKunde", vorher);
                Umgebung.Sql("delete from KUNDEN where Nummer in ('00D1', '00D2')");
            }
        }

        /// <summary>
        /// The next number keeps prefix and width: K0099 gives K0100, 99 gives 100, K-99 gives
        /// K-100.
        /// </summary>
        [Theory]
        [InlineData("K0099", "K0100")]
        [InlineData("99", "100")]
        [InlineData("K-99", "K-100")]
        public void ManuelleKundennummerFolgtAufDenLetztenSchluessel(string letzter, string naechster)
        {
            // The inserted number is the key that the next manually numbered customer must follow.
            Umgebung.Sql("insert into KUNDEN (Nummer, Name) values ('" + letzter + "', 'Letzter')");
            Umgebung.Argumente("-kdnrermittlung", "manuell");
            try
            {
                // The email is unique per case, so no existing customer matches and a new one has
                // to be created.
                string nr = Importieren(Bestellung("T400", "manuell-" + letzter + "@example.com"));
                Assert.Equal(naechster, Kunde(nr));
                Assert.Equal("manuell-" + letzter + "@example.com", Wert("select EMail from KUNDEN where Nummer = '" + naechster + "'"));
            }
            finally
            {
                Umgebung.Argumente();
                // Removes both customers and the delivery address stored under KUL plus the new
                // number.
                Umgebung.Sql("delete from KUNDEN where Nummer in ('" + letzter + "', '" + naechster + "'); delete from ADRESS where Adresstyp = 'KUL" + naechster + "'");
            }
        }

        [Fact]
        public void BelegnummerIstShopIdMitBuchstabenWennVergeben()
        {
            string vorher = Option.GetOption("BelegNummerAutomatisch");
            // With automatic numbering off, the shop Id becomes the document number.
            Option.SetOption("BelegNummerAutomatisch", "false");
            try
            {
                Assert.Equal("T300", Importieren(Bestellung("T300", "erika@example.com")));
                // The Id T300 is already taken, so the letter a is appended, then b on the next
                // import.
                Assert.Equal("T300a", Importieren(Bestellung("T300", "erika@example.com")));
                Assert.Equal("T300b", Importieren(Bestellung("T300", "erika@example.com")));
            }
            finally
            {
                Option.SetOption("BelegNummerAutomatisch", vorher);
            }
        }

        [Fact]
        public void UnbekannterArtikelWirdErsatzartikelOderFehlt()
        {
            string unbekannt = "<Position Typ=\"A\"><Nummer>4711</Nummer><Menge>1</Menge><Bezeichnung>Sonderposten</Bezeichnung></Position>";
            // The configured substitute article; the assertions below expect it to be 9999.
            string ersatz = Option.GetOption("BelegFehlerArtikel");
            MemoryAppender log = Mitschneiden();
            try
            {
                string nr = Importieren(Bestellung("T500", "erika@example.com", unbekannt));
                // The substitute takes the position, and the original number is appended to the
                // description.
                Assert.Equal("9999|Sonderposten (Original: 4711)", Wert("select Artikelnummer || '|' || Bezeichnung as x from BELEGP where Belegnummer = '" + nr + "'"));
                Assert.Contains("WARN Artikel nicht vorhanden: 4711", Meldungen(log));
                // A substituted article only logs a warning; the error flag stays false.
                Assert.False(Selectline.Instance.Fehler);

                // With no substitute, the unknown position cannot be kept.
                Option.SetOption("BelegFehlerArtikel", "");
                File.WriteAllText(Path.Combine(Umgebung.Ablage, "beleg_T501.xml"), Bestellung("T501", "erika@example.com", unbekannt + Position));
                Umgebung.Argumente();
                Assert.False(Program.Uebertragen());
                // The run reports failure, yet the document is written with only article 2000, so
                // the unknown line is dropped rather than the whole order.
                Assert.Equal("2000", Wert("select group_concat(Artikelnummer) as x from BELEGP where Belegnummer = (select Belegnummer from BELEG where IhrAuftrag = 'T501')"));
            }
            finally
            {
                Log.Root.RemoveAppender(log);
                Option.SetOption("BelegFehlerArtikel", ersatz);
            }
        }

        [Theory]
        [InlineData(".xml.gz", false)]
        [InlineData(".xml.gz.encrypt", false)]
        [InlineData(".xml.gz.encrypt", true)]
        public void KomprimierteUndVerschluesselteBelegdateienWerdenGelesen(string endung, bool debug)
        {
            // The folder name includes the ending and the debug flag, so the three cases never
            // share files.
            string ordner = Path.Combine(Umgebung.Ordner, "verpackt" + endung + debug);
            Directory.CreateDirectory(ordner);
            MemoryStream daten = new MemoryStream();
            // The GZipStream must be disposed before ToArray so the final compressed block is
            // flushed into daten.
            using (GZipStream gz = new GZipStream(daten, CompressionMode.Compress))
            {
                byte[] xml = Encoding.UTF8.GetBytes(Bestellung("T700", "erika@example.com"));
                gz.Write(xml, 0, xml.Length);
            }
            byte[] inhalt = daten.ToArray();
            string schluessel = "0123456789ABCDEFFEDCBA987654321089ABCDEF01234567";
            if (endung.EndsWith(".encrypt"))
                using (TripleDES des = TripleDES.Create())
                    inhalt = des.CreateEncryptor(Funktionen.HexStringToBytes(schluessel), new byte[8]).TransformFinalBlock(inhalt, 0, inhalt.Length);
            string datei = Path.Combine(ordner, "beleg_T700" + endung);
            File.WriteAllBytes(datei, inhalt);
            string vorher = Option.GetOption("SyOPSKey");
            // The reader decrypts with the hex key held in this option, so it gets the same key
            // used to encrypt.
            Option.SetOption("SyOPSKey", schluessel);
            if (debug) Umgebung.Argumente("-debug");
            try
            {
                Daten.Beleg beleg = new Xml { Ablage = ordner, Datei = "beleg_T700" + endung }.Beleg();

                Assert.Equal("T700", beleg.Id);
                Assert.Single(beleg.Positionen);
                // Reading removes the packed file unless -debug is set, so the file still exists
                // only in the debug case.
                Assert.Equal(debug, File.Exists(datei));
            }
            finally
            {
                Option.SetOption("SyOPSKey", vorher);
                Umgebung.Argumente();
            }
        }
    }
}
