/*
 * Checks two ways the program starts: the main window shown with the test command line reports the
 * Selectline-active status, and a run of Program.Main without a window returns 0, stores the
 * transfer time and uploads gzipped article and customer files to the FTP folder.
 */
using System;
using System.IO;
using WelviTix.Prozess;
using Xunit;

namespace WelviTix.Tests
{
    public class StartTests
    {
        [Fact]
        public void HauptfensterZeigtSelectlineAktiv()
        {
            Umgebung.Argumente();
            FormMain form = FormMain.getInstance();
            form.Show();
            Assert.Equal(Selectline.Instance.strMessageSelectlineAktiv, form.Status);
            form.Close();
        }

        [Fact]
        public void TransferOhneFensterEndetMitNullUndMerktSichDieZeit()
        {
            string ftp = Umgebung.FtpStarten();
            // One second earlier than now, so the check still holds if the stored time text drops
            // the fractions of a second.
            DateTime vorher = DateTime.Now.AddSeconds(-1);

            int ergebnis = Program.Main(new[] { "-transfer", "-init", "-settings", Umgebung.Einstellungen });

            Assert.Equal(0, ergebnis);
            Assert.True(DateTime.Parse(Option.GetOption("LetzteUebertragung")) >= vorher);
            Assert.True(File.Exists(Path.Combine(ftp, "artikel_1000.xml.gz")));
            Assert.True(File.Exists(Path.Combine(ftp, "kunde_10001.xml.gz")));
            // Clears the FTP address so later tests don't upload to the server this test started.
            Option.SetOption("FtpServer", "");
        }
    }
}
