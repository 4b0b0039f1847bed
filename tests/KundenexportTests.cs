/*
 * Tests the customer export. A full transfer writes a gzip XML file per customer, such as
 * kunde_10001.xml.gz, whose Daten elements carry JSON for addresses, contacts and documents. Other
 * tests read customers directly through GetKunden by way of the Kunden helper, filtered with
 * Where. Test rows use numbers starting with 910 so that Aufraeumen can remove them by range in
 * each finally block. Changed options and the private versionSL field are restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using WelviTix.Prozess;
using Xunit;

namespace WelviTix.Tests
{
    public class KundenexportTests
    {
        [Fact]
        public void TransferSchreibtJeShopaktivenKundenEineDateiMitAdressenUndBelegen()
        {
            // Deleted first, so the assertions read a file written by this run.
            File.Delete(Path.Combine(Umgebung.Ablage, "kunde_10001.xml.gz"));
            Umgebung.Argumente("-init");

            Assert.True(Program.Uebertragen());

            XElement wurzel;
            using (GZipStream gz = new GZipStream(File.OpenRead(Path.Combine(Umgebung.Ablage, "kunde_10001.xml.gz")), CompressionMode.Decompress))
                wurzel = XElement.Load(gz);
            Assert.Equal("kunde", (string)wurzel.Attribute("Typ"));
            Assert.Equal("1", (string)wurzel.Element("Kundengruppe").Attribute("Nummer"));
            XElement kunde = wurzel.Element("Kundengruppe").Element("Kunde");
            Assert.Equal("10001", (string)kunde.Attribute("Nummer"));
            Assert.Equal("0", (string)kunde.Attribute("Loeschen"));
            Assert.Equal("erika@example.com", (string)kunde.Element("Benutzer"));
            Assert.Equal("Mustermann", (string)kunde.Element("Adresse").Element("Name"));
            Assert.Equal("14T", (string)kunde.Element("Freie").Element("Zahlungsbedingung"));
            // Daten entries are chosen by Kennung and Key1, for example adresse with rechnung for
            // the billing address; Wert holds the JSON.
            Assert.Equal("Musterstraße 1", (string)Json(kunde, "adresse", "rechnung")["Strasse"]);
            Assert.Equal("Gartenweg 2", (string)Json(kunde, "adresse", "liefer")["Strasse"]);
            Assert.Equal("101", (string)Json(kunde, "adresse", "kontakt")["Id"]);

            // Document entries use Key1 for the document type and Key2 for the number. _Positionen
            // is keyed by position Kennung and _Pakete by package index.
            JObject beleg = JObject.Parse((string)kunde.Elements("Daten").Single(d => (string)d.Attribute("Key1") == "B" && (string)d.Attribute("Key2") == "100001").Element("Wert"));
            Assert.Equal("100001", (string)beleg["_Kopf"]["Belegnummer"]);
            Assert.Equal("QB100001", (string)beleg["_Lieferadresse"]["Adresstyp"]);
            Assert.Equal(2, ((JObject)beleg["_Positionen"]).Count);
            Assert.Equal("Geschenk", (string)beleg["_Positionen"]["6f1c2d8a-0b1e-4c55-9e77-3a0d1b2c3d01"]["Frei1"]);
            Assert.Equal("00340434161094042557", (string)beleg["_Pakete"]["1"]["Paketnummer"]);
        }

        [Fact]
        public void FehlerhafterBelegfilterSchreibtKundenOhneBelegeUndMeldetFehler()
        {
            string filter = Option.GetOption("SelectlineDatenfilterBeleg");
            string letzte = Option.GetOption("LetzteUebertragung");
            string datei = Path.Combine(Umgebung.Ablage, "kunde_10001.xml");
            File.Delete(datei);
            // A filter on a column that does not exist makes the document query fail while the
            // customer query still runs.
            Option.SetOption("SelectlineDatenfilterBeleg", "BELEG.Gibtsnicht=1");
            try
            {
                // "-zip 0" writes a plain kunde_10001.xml, which XElement.Load reads without
                // decompressing.
                Umgebung.Argumente("-init", "-zip", "0");

                Assert.False(Program.Uebertragen());

                XElement kunde = XElement.Load(datei).Element("Kundengruppe").Element("Kunde");
                Assert.NotNull(Json(kunde, "adresse", "liefer"));
                Assert.DoesNotContain(kunde.Elements("Daten"), d => (string)d.Attribute("Kennung") == "beleg");
                // A failed run does not advance the last transfer time, so the next incremental
                // run covers the same period.
                Assert.Equal(letzte, Option.GetOption("LetzteUebertragung"));
            }
            finally
            {
                Option.SetOption("SelectlineDatenfilterBeleg", filter);
            }
        }

        [Fact]
        public void ShopaktivKommtAbVersion151AusEcomkunden()
        {
            // versionSL is a private instance field, so reflection is needed to change it.
            FieldInfo version = typeof(Selectline).GetField("versionSL", BindingFlags.NonPublic | BindingFlags.Instance);
            Selectline sl = Program.Verbinden();
            object vorher = version.GetValue(sl);
            try
            {
                Kunde("91001", "ShopAktiv", "1");
                Kunde("91002", "ShopAktiv", "0");
                // ECOMKUNDEN contradicts ShopAktiv on purpose (91001 inactive, 91002 active), so
                // the result shows which source was read.
                Umgebung.Sql("insert into ECOMKUNDEN values ('91001', 0), ('91002', 1)");

                Assert.Equal(new[] { "91002" }, Nummern(Kunden("'91001','91002'")));
                // At 15.0.9 the shop-active flag is taken from KUNDEN.ShopAktiv instead.
                version.SetValue(sl, new Version(15, 0, 9));
                Assert.Equal(new[] { "91001" }, Nummern(Kunden("'91001','91002'")));
            }
            finally
            {
                // Restored so later calls on this connection use the original version.
                version.SetValue(sl, vorher);
                Aufraeumen();
            }
        }

        [Fact]
        public void PositionenTragenNettoUndBruttoNachPreistypDesBelegs()
        {
            try
            {
                Kunde("91003");
                Beleg("R", "91003001", "91003", "N", "2024-06-01T00:00:00");
                Beleg("A", "91003002", "91003", "B", "2024-06-01T00:00:00");
                // The N document stores net prices (10 and 20); the B document stores gross prices
                // (11.9 and 23.8); both at 19 percent.
                Umgebung.Sql("insert into BELEGP (Kennung, Belegtyp, Belegnummer, Menge, Einzelpreis, Gesamtpreis, Steuerprozent) values "
                    + "('91003-N', 'R', '91003001', 2, 10, 20, 19), ('91003-B', 'A', '91003002', 2, 11.9, 23.8, 19)");

                Daten.Daten kunde = Kunden("'91003'").Single();

                JToken netto = Json(kunde, "R")["_Positionen"]["91003-N"];
                // Both positions carry all four prices: 10 × 1.19 = 11.9 gross, and 23.8 / 1.19 =
                // 20 net.
                Assert.Equal(new[] { 10.0, 20.0, 11.9, 23.8 }, Preise(netto));
                JToken brutto = Json(kunde, "A")["_Positionen"]["91003-B"];
                Assert.Equal(new[] { 10.0, 20.0, 11.9, 23.8 }, Preise(brutto));
            }
            finally
            {
                Aufraeumen();
            }
        }

        [Fact]
        public void StandardLieferadresseUndStandardkontaktSindMarkiert()
        {
            try
            {
                // The default delivery address is 91042 and the default contact is 91041; contacts
                // hang on the CRM main address 91040.
                Kunde("91004", "StandardLieferadresse", "91042", "CRM_AdressenID", "91040", "StandardAnsprechpartner", "91041");
                // Rows 91043 belong to another customer and must not appear in the result.
                Umgebung.Sql("insert into ADRESS (Adresse, Adresstyp, Name) values (91041, 'KUL91004', 'Lager'), (91042, 'KUL91004', 'Büro'), (91043, 'KUL91009', 'Fremd')");
                Umgebung.Sql("insert into CRM_ADRESSEN (Id, Hauptadresse, Name) values (91041, 91040, 'Chefin'), (91042, 91040, 'Einkauf'), (91043, 91049, 'Fremd')");

                Daten.Daten kunde = Kunden("'91004'").Single();

                // The keys are address or contact ids; Key2 is "standard" only for the default.
                Assert.Equal(new Dictionary<string, string> { { "91041", "" }, { "91042", "standard" } }, Marken(kunde, "liefer", "Adresse"));
                Assert.Equal(new Dictionary<string, string> { { "91041", "standard" }, { "91042", "" } }, Marken(kunde, "kontakt", "Id"));
            }
            finally
            {
                Aufraeumen();
            }
        }

        [Fact]
        public void InkrementellNurKundenMitGeaendertemSatzOderBeleg()
        {
            string letzte = Option.GetOption("LetzteUebertragung");
            string jetzt = DateTime.Now.ToString("s");
            try
            {
                Kunde("91005", "BearbeitetAm", jetzt);
                Kunde("91006", "BearbeitetAm", "2024-01-01T00:00:00");
                Kunde("91007", "BearbeitetAm", "2024-01-01T00:00:00");
                Beleg("B", "91006001", "91006", "B", jetzt);
                Beleg("B", "91007001", "91007", "B", "2024-01-01T00:00:00");
                // The last transfer is set one minute back, so jetzt counts as changed and the
                // fixed old timestamps do not.
                Option.SetOption("LetzteUebertragung", DateTime.Now.AddMinutes(-1).ToString("s"));

                // Without -init only 91005 (changed customer) and 91006 (changed document) are
                // read; with -init all three are.
                Assert.Equal(new[] { "91005", "91006" }, Nummern(Kunden("'91005','91006','91007'", false)));
                Assert.Equal(new[] { "91005", "91006", "91007" }, Nummern(Kunden("'91005','91006','91007'")));
            }
            finally
            {
                Option.SetOption("LetzteUebertragung", letzte);
                Aufraeumen();
            }
        }

        /// <summary> The customers of these numbers as the transfer reads them. </summary>
        private static List<Daten.Daten> Kunden(string nummern, bool init = true)
        {
            // With -init every matching customer is read; without it the read is incremental.
            Umgebung.Argumente(init ? new[] { "-init" } : new string[0]);
            Selectline sl = Program.Verbinden();
            // Limits the read to the given numbers and is cleared afterwards so the filter does
            // not stay on the connection.
            sl.Where = "KUNDEN.Nummer in (" + nummern + ")";
            List<Daten.Daten> liste = new List<Daten.Daten>();
            // GetKunden gives one customer per call and null once all are read.
            for (Daten.Daten kunde; (kunde = sl.GetKunden()) != null; )
                liste.Add(kunde);
            sl.Where = "";
            return liste;
        }

        private static List<string> Nummern(List<Daten.Daten> kunden)
        {
            return kunden.Select(k => k.GetAttribut("Nummer")).ToList();
        }

        /// <summary> A customer, shop-active in ECOMKUNDEN unless ShopAktiv is given; further pairs of column and value. </summary>
        private static void Kunde(string nummer, params string[] felder)
        {
            // felder holds pairs of column and value; Kunde("91003") inserts ('91003', 'Kunde
            // 91003') and then ECOMKUNDEN ('91003', 1).
            string spalten = "Nummer, Name", werte = "'" + nummer + "', 'Kunde " + nummer + "'";
            for (int i = 0; i < felder.Length; i += 2)
            {
                spalten += ", " + felder[i];
                werte += ", '" + felder[i + 1] + "'";
            }
            Umgebung.Sql("insert into KUNDEN (" + spalten + ") values (" + werte + ")");
            if (!felder.Contains("ShopAktiv"))
                Umgebung.Sql("insert into ECOMKUNDEN values ('" + nummer + "', 1)");
        }

        private static void Beleg(string typ, string nummer, string kunde, string preistyp, string bearbeitet)
        {
            // The document date is fixed; only BearbeitetAm varies, because the incremental test
            // depends on it.
            Umgebung.Sql(string.Format("insert into BELEG (Belegtyp, Belegnummer, Datum, Adressnummer, PreisTyp, BearbeitetAm) values ('{0}', '{1}', '2024-06-01T00:00:00', '{2}', '{3}', '{4}')",
                typ, nummer, kunde, preistyp, bearbeitet));
        }

        private static void Aufraeumen()
        {
            // Every row created by these tests uses a number in the 910 or 91000–91999 ranges, so
            // these deletes remove exactly them.
            Umgebung.Sql("delete from KUNDEN where Nummer like '910%'");
            Umgebung.Sql("delete from ECOMKUNDEN where Kundennummer like '910%'");
            Umgebung.Sql("delete from ADRESS where Adresse between 91000 and 91999");
            Umgebung.Sql("delete from CRM_ADRESSEN where Id between 91000 and 91999");
            Umgebung.Sql("delete from BELEG where Belegnummer like '910%'");
            Umgebung.Sql("delete from BELEGP where Belegnummer like '910%'");
        }

        private static JObject Json(XElement kunde, string kennung, string key1)
        {
            // Returns null when no element matches, which is what Assert.NotNull checks.
            XElement daten = kunde.Elements("Daten").FirstOrDefault(d => (string)d.Attribute("Kennung") == kennung && (string)d.Attribute("Key1") == key1);
            return daten == null ? null : JObject.Parse((string)daten.Element("Wert"));
        }

        private static JObject Json(Daten.Daten kunde, string belegtyp)
        {
            // Single throws unless exactly one document of that type exists for the customer.
            return JObject.Parse(kunde.Elemente.Single(d => d.GetAttribut("Kennung") == "beleg" && d.GetAttribut("Key1") == belegtyp).GetWert("Wert"));
        }

        private static double[] Preise(JToken position)
        {
            // Fixed order: net unit price, net total, gross unit price, gross total.
            return new[] { "syEinzelpreisNetto", "syGesamtpreisNetto", "syEinzelpreisBrutto", "syGesamtpreisBrutto" }.Select(n => (double)position[n]).ToArray();
        }

        /// <summary> Key2 of the customer's addresses of this kind, by the given JSON field. </summary>
        private static Dictionary<string, string> Marken(Daten.Daten kunde, string art, string feld)
        {
            // ToDictionary throws if two entries share the same id in the given field.
            return kunde.Elemente.Where(d => d.GetAttribut("Key1") == art)
                .ToDictionary(d => (string)JObject.Parse(d.GetWert("Wert"))[feld], d => d.GetAttribut("Key2"));
        }
    }
}
