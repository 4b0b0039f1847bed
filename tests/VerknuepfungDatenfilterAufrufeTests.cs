/*
 * Tests the main window's shortcut dialog and the shortcut file it writes, the data-filter check,
 * the reading of discount groups and data lists from the Selectline database, and the lookup of
 * the COM server's program path in the registry. Kommandozeile, Option and the FormMain and
 * Selectline instances are shared by all tests, so most tests first reset the command line through
 * Umgebung.Argumente. Options, the command line and registry keys that a test changes are put back
 * in a finally block. Test parallelization is disabled, so this shared state is never used by two
 * tests at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;
using WelviTix.Konverter;
using WelviTix.Prozess;
using WelviTix.Schema;
using Xunit;

namespace WelviTix.Tests
{
    public class VerknuepfungDatenfilterAufrufeTests
    {
        [Fact]
        public void VerknuepfungAusDemHauptfensterStartetMitDenGewaehltenSchaltern()
        {
            // Saved because the test switches to the test folder so that the relative settings
            // path resolves; the finally block restores it.
            string ordner = Environment.CurrentDirectory;
            string datei = Path.Combine(Umgebung.Ordner, "Shopconnector - settings.lnk");
            // Stays null if the dialog never opened, and then the ContainsKey check below throws.
            SortedList<string, string> ohneRecords = null;
            FormMain form = FormMain.getInstance();
            // The dialog is modal: the timer fills it in and creates the shortcut as "Erstellen" does.
            Timer timer = new Timer { Interval = 100 };
            // Polls for the open dialog and returns until it appears, then stops the timer so the
            // dialog is filled in only once.
            timer.Tick += (s, e) =>
            {
                FormShortcut dialog = Application.OpenForms.OfType<FormShortcut>().FirstOrDefault();
                if (dialog == null)
                    return;
                timer.Stop();
                // buildArguments is private, so it is reached by reflection and called twice: with
                // an empty records box and with "5".
                MethodInfo buildArguments = typeof(FormShortcut).GetMethod("buildArguments", BindingFlags.NonPublic | BindingFlags.Instance);
                dialog.Controls["comboBoxChannel"].Text = "amazon";
                ((CheckBox)dialog.Controls["checkBoxInit"]).Checked = true;
                ((CheckBox)dialog.Controls["checkBoxDebug"]).Checked = true;
                dialog.Controls["comboBoxKdnrermittlung"].Text = "manuell";
                // A value with a space, to check that the shortcut quotes it and the split below
                // keeps it whole.
                dialog.Controls["textBoxLogconfig"].Text = "mein Log.config";
                dialog.Controls["textBoxRecords"].Text = "";
                ohneRecords = (SortedList<string, string>)buildArguments.Invoke(dialog, null);
                dialog.Controls["textBoxRecords"].Text = "5";
                Funktionen.createDesktopShortcut(datei, (SortedList<string, string>)buildArguments.Invoke(dialog, null));
                // Closing the modal dialog lets the PerformClick call below return.
                dialog.Close();
            };
            try
            {
                // A relative settings path as start.sh gives it.
                Environment.CurrentDirectory = Umgebung.Ordner;
                Kommandozeile.Setze(new[] { "-settings", "settings.xml" });
                form.Show();
                timer.Start();
                // PerformClick blocks while the modal dialog is open; the timer ticks on the same
                // message loop and closes it.
                form.Controls.OfType<Button>().First(b => b.Text == "Verknüpfung erstellen").PerformClick();
            }
            finally
            {
                Environment.CurrentDirectory = ordner;
                form.Close();
            }

            // An empty records box leaves the key out entirely rather than writing an empty value.
            Assert.False(ohneRecords.ContainsKey("records"));
            // Split as the shell splits the shortcut's arguments.
            string argumente = File.ReadAllLines(datei).First(z => z.StartsWith("Arguments=")).Substring(10);
            // A quoted run gives group 1 without its quotes, otherwise a run of non-spaces gives
            // group 2; -logconfig "mein Log.config" becomes the two items -logconfig and mein
            // Log.config.
            Kommandozeile.Setze(Regex.Matches(argumente, "\"([^\"]*)\"|(\\S+)").Cast<Match>().Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray());
            try
            {
                Assert.Equal("amazon", Kommandozeile.getArg("channel", null));
                Assert.Equal(true, Kommandozeile.getArg("init", false));
                // For unchosen switches the value is the given default, whether the switch is
                // absent or written with that value.
                Assert.Equal(false, Kommandozeile.getArg("transfer", false));
                Assert.Equal("INFO", Kommandozeile.getArg("log", "INFO"));
                Assert.Equal(true, Kommandozeile.getArg("debug", false));
                Assert.Equal("mein Log.config", Kommandozeile.getArg("logconfig", null));
                Assert.Equal("5", Kommandozeile.getArg("records", null));
                Assert.Equal("1", Kommandozeile.getArg("zip", "1"));
                Assert.Equal("manuell", Kommandozeile.getArg("kdnrermittlung", null));
                // The relative settings.xml was turned into the absolute path against the current
                // directory.
                Assert.Equal(Umgebung.Einstellungen, Kommandozeile.getArg("settings", null));
            }
            finally
            {
                // Resets the shared command line for later tests.
                Umgebung.Argumente();
            }
        }

        [Fact]
        public void VerknuepfungsdateiNenntLaufendesProgrammArgumenteUndOrdner()
        {
            string datei = Path.Combine(Umgebung.Ordner, "verknuepfung.lnk");
            // init has an empty value and should be written as a bare switch; the settings path
            // has spaces to force quoting.
            SortedList<string, string> argumente = new SortedList<string, string> { { "init", "" }, { "settings", "/tmp/mit Leerzeichen/settings.xml" } };

            string pfad = Funktionen.createDesktopShortcut(datei, argumente);

            string programm = Application.ExecutablePath;
            Assert.Equal(datei, pfad);
            // Switches follow the SortedList's key order, so init comes before settings; the
            // working directory is the running program's folder.
            Assert.Equal(new[] { "TargetPath=" + programm, "Arguments=-init -settings \"/tmp/mit Leerzeichen/settings.xml\"", "WorkingDirectory=" + Path.GetDirectoryName(programm) }, File.ReadAllLines(pfad));
        }

        [Theory]
        [InlineData("SelectlineDatenfilterArtikel", "ART.Gibtsnicht=1")]
        [InlineData("SelectlineDatenfilterKontaktadresse", "CRM_ADRESSEN.Gibtsnicht=1")]
        public void DatenfilterTestMeldetFehlerhafteAbfrage(string strOption, string strFilter)
        {
            Umgebung.Argumente();
            // Kept so the finally block can restore the sample filter.
            string strAlt = Option.GetOption(strOption);
            // Counted before and after, to show that testing the filters leaves the BELEG table
            // unchanged.
            long belege = Convert.ToInt64(Umgebung.Wert("select count(*) as Anzahl from BELEG"));
            try
            {
                // The sample filters all run, so no option is reported; a filter on a column that
                // doesn't exist returns just that option's name.
                Assert.Empty(FormMain.getInstance().DatenfilterTesten());
                Option.SetOption(strOption, strFilter);
                Assert.Equal(new[] { strOption }, FormMain.getInstance().DatenfilterTesten());
            }
            finally
            {
                Option.SetOption(strOption, strAlt);
            }
            Assert.False(Selectline.Instance.Test);
            Assert.Equal(belege, Convert.ToInt64(Umgebung.Wert("select count(*) as Anzahl from BELEG")));
            // The failing filter query leaves the error flag set; it is cleared so later tests
            // start clean.
            Selectline.Instance.Fehler = false;
        }

        [Fact]
        public void RabattgruppenStufenAusGrundrabattStaffelUndZweitemRabatt()
        {
            Umgebung.Argumente();
            Selectline sl = Program.Verbinden();
            // Scale STAFFEL8 with steps at quantities 5 and 20 and a row at quantity 0 that
            // doesn't show up in the expected levels.
            Umgebung.Sql("insert into MENGRABP values ('STAFFEL8', 5, 5), ('STAFFEL8', 20, 8), ('STAFFEL8', 0, 7)");
            // The first row has condition A-8, scale STAFFEL8, base 10 and second discount 2; the
            // second has no scale, base 3 and second discount 0.
            Umgebung.Sql("insert into RABGRUP values ('K8', 1, 'A-8', '1', 'STAFFEL8', 10, 2), ('K8', 4, 'B', '1', null, 3, 0)");

            List<Rabattgruppe> gruppen = sl.GetRabattgruppen().FindAll(g => g.Nummer == "K8");

            Assert.Equal(2, gruppen.Count);
            Assert.Equal(new[] { 1, 0 }, gruppen.Select(g => g.First));
            Assert.Equal(RabattgruppeBedingungTyp.Artikel, gruppen[0].Bedingung.Typ);
            Assert.Equal("A-8", gruppen[0].Bedingung.Wert);
            Assert.Equal(RabattgruppeBedingungTyp.Beleg, gruppen[1].Bedingung.Typ);
            // Base discount at 0, each scale step less the base; Rabatt2 as level 2 only when not 0.
            Assert.Equal(new[] { 1, 2 }, gruppen[0].Rabattstufe.Select(r => r.Prioritaet));
            // Base 10 gives -10 at quantity 0; step 5 adds to it for -15 at 5, step 8 for -18 at
            // 20.
            Assert.Equal(new[] { "0:-10", "5:-15", "20:-18" }, gruppen[0].Rabattstufe[0].Rabatt.Select(r => r.Menge + ":" + r.Wert));
            Assert.Equal(new[] { "0:-2" }, gruppen[0].Rabattstufe[1].Rabatt.Select(r => r.Menge + ":" + r.Wert));
            // Rabatt2 is 0 here, so there is only the one base level.
            Assert.Equal(new[] { "0:-3" }, gruppen[1].Rabattstufe.Single().Rabatt.Select(r => r.Menge + ":" + r.Wert));
        }

        [Fact]
        public void DatenlisteLiefertZeilenUndXmlWriteSchreibtSie()
        {
            Umgebung.Argumente();
            Selectline sl = Program.Verbinden();
            // Cleared so the later check shows that an empty result doesn't set the flag.
            sl.Fehler = false;
            Dataset dataset = new Dataset();

            // The column list gives the keys of each row's cells.
            sl.GetDatenliste(ref dataset, "Artikelnummer, Bezeichnung", "select Artikelnummer, Bezeichnung from ART where Artikelnummer in ('1000', '2000') order by Artikelnummer");
            Xml xml = new Xml { Ablage = Umgebung.Ordner, Datei = "datenliste.xml" };
            xml.Write(dataset, typeof(Dataset));

            Dataset gelesen;
            using (FileStream stream = File.OpenRead(xml.Pfad))
                gelesen = (Dataset)new XmlSerializer(typeof(Dataset)).Deserialize(stream);
            Assert.Equal(new[] { "Artikelnummer=1000", "Bezeichnung=Kaffeebecher", "Artikelnummer=2000", "Bezeichnung=Untersetzer" }, gelesen.Rows.SelectMany(r => r).Select(c => c.Key + "=" + c.Value));
            // A file that can't be written is an error for the caller.
            Assert.ThrowsAny<Exception>(() => new Xml { Ablage = Path.Combine(Umgebung.Ordner, "gibtsnicht"), Datei = "datenliste.xml" }.Write(dataset, typeof(Dataset)));

            Dataset leer = new Dataset();
            sl.GetDatenliste(ref leer, "Artikelnummer", "select Artikelnummer from ART where Artikelnummer='gibtsnicht'");
            // No matching row leaves Rows null rather than an empty list.
            Assert.Null(leer.Rows);
            Assert.False(sl.Fehler);
            sl.GetDatenliste(ref leer, "Artikelnummer", "select Artikelnummer from GIBTSNICHT");
            // A query on a missing table sets Fehler instead of throwing.
            Assert.True(sl.Fehler);
            sl.Fehler = false;
        }

        [Fact]
        public void SelectlineInfoLiestDenProgrammpfadDesComServers()
        {
            // Mono keeps its registry in files; this keeps the test's keys out of the machine's store.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Umgebung.Ordner, "registry"));
            // Links the ProgID key to the CLSID key below.
            const string clsid = "{0B5F6A8E-1C2D-4E3F-9A0B-8C7D6E5F4A3B}";
            // Without the keys the lookup yields an empty string.
            Assert.Equal("", Selectline.SelectlineInfo());
            try
            {
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Classes\XFakt.App\CLSID", "", clsid);
                // SelectlineInfo follows the CLSID named under XFakt.App to that class's
                // LocalServer32 default value.
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Classes\CLSID\" + clsid + @"\LocalServer32", "", @"C:\Programme\XFakt\XFakt.exe");
                Assert.Equal(@"C:\Programme\XFakt\XFakt.exe", Selectline.SelectlineInfo());
            }
            finally
            {
                // False means no exception if the key is already gone.
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\Classes\XFakt.App", false);
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\Classes\CLSID\" + clsid, false);
            }
        }
    }
}
