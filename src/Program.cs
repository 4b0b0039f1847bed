/*
 * Starts the program and drives one transfer. Main runs the headless transfer or opens the window.
 * Uebertragen connects through Verbinden, gathers orders from the Amazon converter or from
 * "beleg*" files, and adds each one to Selectline. It then reads articles and customers through
 * Lesen and exports them to Amazon, or writes them with Schreiben. Failures are gathered in one
 * flag from local errors, sl.Fehler and the Amazon object's Fehler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using log4net;
using WelviTix.Daten;
using WelviTix.Konverter;
using WelviTix.Prozess;
using WelviTix.Transfer;

namespace WelviTix
{
    public static class Program
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Reads the command line, configures log4net and loads the settings; with -transfer it
        /// runs one transfer without a window and exits with 0, or 1 when it failed; otherwise it
        /// opens the main window.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Setze runs first so that every later getArg reads these arguments, including the
            // settings path and the log options, instead of parsing Environment.GetCommandLineArgs
            // itself.
            Kommandozeile.Setze(args);
            LogKonfigurieren();
            // This first access to Option.Einstellungen loads the settings file before the
            // transfer or the window uses it.
            log.InfoFormat("Einstellungen: {0} ({1} Optionen)", Option.Pfad, Option.Einstellungen.Tables["Option"].Rows.Count);

            // A bare "-transfer" gives true; "-transfer false" gives the string "false", which
            // Convert.ToBoolean turns into false.
            if (Convert.ToBoolean(Kommandozeile.getArg("transfer", false)))
                return Uebertragen() ? 0 : 1;

            Application.EnableVisualStyles();
            Application.Run(FormMain.getInstance());
            return 0;
        }

        private static void LogKonfigurieren()
        {
            string strConfig = Convert.ToString(Kommandozeile.getArg("logconfig", "Log.config"));
            // A relative config path is resolved against the program folder, not the current
            // directory.
            if (!Path.IsPathRooted(strConfig))
                strConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strConfig);
            log4net.Config.XmlConfigurator.Configure(new FileInfo(strConfig));
            log4net.Repository.Hierarchy.Hierarchy hierarchy = (log4net.Repository.Hierarchy.Hierarchy)LogManager.GetRepository();
            // The level is looked up by name, e.g. "-log DEBUG". An unknown name gives null, so
            // the level from the config file stays.
            hierarchy.Root.Level = hierarchy.LevelMap[Convert.ToString(Kommandozeile.getArg("log", "INFO"))] ?? hierarchy.Root.Level;
            hierarchy.RaiseConfigurationChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Connects to Selectline with the settings' user, client, price filter, FTP server and
        /// last transfer time (MinValue with -init).
        /// </summary>
        public static Selectline Verbinden()
        {
            Selectline sl = Selectline.Instance;
            sl.Kuerzel = Option.GetOption("SelectlineKuerzel");
            sl.Passwort = Option.GetOption("SelectlinePasswort");
            sl.Mandant = Option.GetOption("SelectlineMandant");
            sl.WherePreis = Option.GetOption("SelectlineDatenfilterPreis");
            // The FTP client exists only when FtpServer is set, and Schreiben uploads only when
            // sl.Ftp is not null.
            if (Option.GetOption("FtpServer") != "")
                sl.Ftp = new Ftp(Option.GetOption("FtpServer"), Option.GetOption("FtpBenutzer"), Option.GetOption("FtpPasswort"));
            DateTime dtLetzte = DateTime.MinValue;
            // The stored time is read back in the invariant culture, matching the "s" format that
            // Uebertragen writes. With -init or no stored time it stays MinValue.
            if (!Convert.ToBoolean(Kommandozeile.getArg("init", false)) && Option.GetOption("LetzteUebertragung") != "")
                dtLetzte = DateTime.Parse(Option.GetOption("LetzteUebertragung"), CultureInfo.InvariantCulture);
            sl.LetzteUebertragung = dtLetzte;
            sl.SelectlineVerbinden();
            sl.SelectlineMandantAuswahl(1);
            return sl;
        }

        /// <summary>
        /// One transfer on the channel of the command line. After a run without errors its start
        /// time is kept as LetzteUebertragung. Returns whether it ran without errors.
        /// </summary>
        public static bool Uebertragen()
        {
            // The start time, not the end time, is what a run without errors stores.
            DateTime dtStart = DateTime.Now;
            Selectline sl = Verbinden();
            if (!sl.Aktiv)
            {
                log.Error(sl.strMessageSelectlineInaktiv);
                return false;
            }
            bool boolFehler = false;
            // "-records 10" caps each list at 10 and 0 reads all. A bare "-records" yields true,
            // which Convert.ToInt32 turns into 1.
            int intRecords = Convert.ToInt32(Kommandozeile.getArg("records", "0"));
            // Only the exact, case-sensitive string "amazon" selects Amazon; any other channel
            // takes the file path.
            bool boolAmazon = Convert.ToString(Kommandozeile.getArg("channel", Enums.Channel.ELNOREX)) == Enums.Channel.AMAZON;
            AmazonKonverter amazon = new AmazonKonverter();
            Amazon.Amazon mws = boolAmazon ? new Amazon.Amazon() : null;
            Xml xml = new Xml();
            xml.Ablage = Option.GetOption("AllgemeinOrdner");

            List<Beleg> belege = new List<Beleg>();
            if (boolAmazon)
            {
                amazon.Amazon = mws;
                belege = amazon.Beleg();
            }
            else
            {
                foreach (string strDatei in Directory.GetFiles(Option.GetOption("AllgemeinOrdner"), "beleg*"))
                {
                    // Only the file name goes into Datei, because Ablage already holds the folder.
                    xml.Datei = Path.GetFileName(strDatei);
                    Beleg beleg = xml.Beleg();
                    if (beleg != null)
                        belege.Add(beleg);
                    else
                    {
                        log.ErrorFormat("Beleg kann nicht gelesen werden: {0}", strDatei);
                        boolFehler = true;
                    }
                }
            }
            foreach (Beleg beleg in belege)
            {
                // Every order gets its type from the settings, replacing whatever the reader set.
                beleg.Typ = Option.GetOption("BelegBelegtyp");
                try
                {
                    // An order fails when AddBeleg returns false or leaves sl.Fehler set; |= keeps
                    // earlier errors.
                    boolFehler |= !sl.AddBeleg(beleg) || sl.Fehler;
                }
                catch (Exception ex)
                {
                    // e.g. no free customer number; the other orders and the exports still run
                    log.ErrorFormat("Beleg {0}: {1}", beleg.Id, ex.Message);
                    boolFehler = true;
                }
            }
            // Order errors are already in boolFehler, so clearing the flag lets sl.Fehler at 637
            // report only read and write failures.
            sl.Fehler = false;

            sl.Where = Option.GetOption("SelectlineDatenfilterArtikel");
            // GetArtikel is passed as a method and called repeatedly until it returns null or the
            // cap is reached.
            List<Daten.Daten> artikelliste = Lesen(sl.GetArtikel, intRecords);
            if (boolAmazon)
            {
                amazon.Artikel(artikelliste);
                amazon.Report();
                boolFehler |= mws.Fehler;
            }
            else
            {
                Schreiben(sl, xml, artikelliste, "artikel_", xml.Artikel);
                // The customer filter replaces the article filter before the second read.
                sl.Where = Option.GetOption("SelectlineDatenfilterKunde");
                Schreiben(sl, xml, Lesen(sl.GetKunden, intRecords), "kunde_", xml.Kunde);
            }

            boolFehler |= sl.Fehler;
            if (!boolFehler)
                Option.SetOption("LetzteUebertragung", dtStart.ToString("s", CultureInfo.InvariantCulture));
            log.InfoFormat("Übertragung beendet {0}", boolFehler ? "mit Fehlern" : "ohne Fehler");
            return !boolFehler;
        }

        /// <summary> Reads records until none is left, at most intRecords of them (0 = all). </summary>
        private static List<Daten.Daten> Lesen(Func<Daten.Daten> naechster, int intRecords)
        {
            List<Daten.Daten> liste = new List<Daten.Daten>();
            try
            {
                Daten.Daten daten;
                // The cap is checked before naechster is called, so with intRecords 2 no third
                // record is fetched and dropped.
                while ((intRecords == 0 || liste.Count < intRecords) && (daten = naechster()) != null)
                    liste.Add(daten);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                // Reading stops at the exception, but the records read so far are still returned
                // and exported.
                Selectline.Instance.Fehler = true;
            }
            return liste;
        }

        /// <summary>
        /// Writes one file per record ("artikel_&lt;Nummer&gt;.xml" ...) into Ablage and uploads it
        /// when an FTP server is set; a failed write or upload is logged and counts as an error.
        /// </summary>
        private static void Schreiben(Selectline sl, Xml xml, List<Daten.Daten> liste, string strPraefix, Action<Daten.Daten> schreiben)
        {
            foreach (Daten.Daten daten in liste)
            {
                // Datei is set before the delegate and Upload, which both use it. A missing Nummer
                // attribute is "" and gives e.g. "artikel_.xml".
                xml.Datei = strPraefix + daten.GetAttribut("Nummer") + ".xml";
                try
                {
                    schreiben(daten);
                    if (sl.Ftp != null)
                        sl.Ftp.Upload(xml.Pfad, xml.Datei);
                }
                catch (Exception ex)
                {
                    // One failed record is logged and the loop moves on to the rest.
                    log.ErrorFormat("{0}: {1}", xml.Datei, ex.Message);
                    sl.Fehler = true;
                }
            }
        }
    }
}
