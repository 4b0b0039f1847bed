/*
 * Builds one shared main window whose four buttons start the transfer, the data filter test, the
 * Artikelbaumeditor and the shortcut dialog. The constructor takes the field mapping and document
 * filter tables from the settings and lays out the controls. Connecting to Selectline waits until
 * Load, and its result sets the status label. The filter test puts that connection in Test mode,
 * runs six queries in turn and collects the option names whose query set Fehler.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using WelviTix.Artikelbaumeditor;
using WelviTix.Prozess;

namespace WelviTix
{
    /// <summary>
    /// The main window: the state of the Selectline connection and one button each for the
    /// transfer, the data filter test, the Artikelbaumeditor and the shortcut dialog.
    /// </summary>
    public class FormMain : Form
    {
        private static FormMain instance;

        /// <summary> Columns FeldShop, FeldSelectLine, SqlBefehl. </summary>
        public DataTable dtExterneFeldzuordnungenArtikel;
        /// <summary> Columns Kategorie, Sprache, SqlFilter. </summary>
        public DataTable dtDatenfilterDokumente;

        private Label labelStatus;
        private Button buttonUebertragen;
        private Button buttonTesten;
        private Button buttonArtikelbaum;
        private Button buttonVerknuepfung;

        public static FormMain getInstance()
        {
            // A closed form is disposed and cannot be shown again, so a new one is built instead
            // of returning the disposed instance.
            if (instance == null || instance.IsDisposed)
                instance = new FormMain();
            return instance;
        }

        private FormMain()
        {
            // Neither field is ever null: a table missing from the settings file comes back empty
            // with the listed columns.
            dtExterneFeldzuordnungenArtikel = Tabelle("ExterneFeldzuordnungenArtikel", "FeldShop", "FeldSelectLine", "SqlBefehl");
            dtDatenfilterDokumente = Tabelle("DatenfilterDokumente", "Kategorie", "Sprache", "SqlFilter");

            Text = Application.ProductName;
            ClientSize = new Size(320, 200);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            labelStatus = new Label { Location = new Point(12, 12), Size = new Size(296, 20) };
            // Buttons stack at 38-pixel steps, 30 high plus an 8-pixel gap, so the last one starts
            // at 154 and ends at 184, inside the 200-pixel client area.
            buttonUebertragen = Knopf("Übertragung starten", 40, buttonUebertragen_Click);
            buttonTesten = Knopf("Datenfilter testen", 78, buttonTesten_Click);
            buttonArtikelbaum = Knopf("Artikelbaumeditor", 116, buttonArtikelbaum_Click);
            buttonVerknuepfung = Knopf("Verknüpfung erstellen", 154, buttonVerknuepfung_Click);
            Controls.Add(labelStatus);
            // The connection is only tried once the window loads, not when getInstance merely
            // builds the form.
            Load += (sender, e) => ZeigeStatus(Program.Verbinden());
        }

        /// <summary> The settings' table of that name, or an empty one with these columns. </summary>
        private static DataTable Tabelle(string strName, params string[] arrSpalten)
        {
            // DataTableCollection returns null for an unknown name; the fallback table is not
            // added to Option.Einstellungen, so rows put into it are not part of the settings
            // DataSet.
            DataTable dt = Option.Einstellungen.Tables[strName];
            if (dt != null)
                return dt;
            dt = new DataTable(strName);
            foreach (string strSpalte in arrSpalten)
                dt.Columns.Add(strSpalte);
            return dt;
        }

        private Button Knopf(string strText, int intOben, EventHandler klick)
        {
            Button button = new Button { Text = strText, Location = new Point(12, intOben), Size = new Size(296, 30) };
            button.Click += klick;
            Controls.Add(button);
            return button;
        }

        public string Status
        {
            get { return labelStatus.Text; }
        }

        private void ZeigeStatus(Selectline sl)
        {
            labelStatus.Text = sl.Aktiv ? sl.strMessageSelectlineAktiv : sl.strMessageSelectlineInaktiv;
        }

        /// <summary>
        /// Runs the queries of the test interface in Test mode: each only runs and logs its
        /// query. Returns the data filter options whose query failed.
        /// </summary>
        public List<string> DatenfilterTesten()
        {
            Selectline sl = Program.Verbinden();
            List<string> fehlerhaft = new List<string>();
            sl.Test = true;
            try
            {
                // Only the Artikel and Kunde checks load their filter option into Where before
                // querying; the other four are handed over as method groups and set nothing first.
                Pruefen(sl, fehlerhaft, "SelectlineDatenfilterArtikel", () => { sl.Where = Option.GetOption("SelectlineDatenfilterArtikel"); sl.GetArtikel(); });
                Pruefen(sl, fehlerhaft, "SelectlineDatenfilterKunde", () => { sl.Where = Option.GetOption("SelectlineDatenfilterKunde"); sl.GetKunden(); });
                Pruefen(sl, fehlerhaft, "SelectlineDatenfilterBeleg", sl.GetKundeBeleg);
                Pruefen(sl, fehlerhaft, "SelectlineDatenfilterBelegposition", sl.GetKundeBelegpositionen);
                Pruefen(sl, fehlerhaft, "SelectlineDatenfilterKontaktadresse", sl.GetKundeKontaktadresse);
                Pruefen(sl, fehlerhaft, "SelectlineDatenfilterLieferadresse", sl.GetKundeLieferadresse);
            }
            finally
            {
                // Resetting in finally keeps the connection from staying in Test mode when a query
                // throws; such a throw still ends the test without returning the list.
                sl.Test = false;
            }
            return fehlerhaft;
        }

        private static void Pruefen(Selectline sl, List<string> fehlerhaft, string strFilter, Action abfrage)
        {
            // Clearing Fehler before each query makes the flag reflect only that query; otherwise
            // one failure would mark every later filter as faulty too.
            sl.Fehler = false;
            abfrage();
            if (sl.Fehler)
                fehlerhaft.Add(strFilter);
        }

        private void buttonUebertragen_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            // The transfer runs on the UI thread, so the window does not respond until it returns.
            bool boolOk = Program.Uebertragen();
            Cursor = Cursors.Default;
            MessageBox.Show(boolOk ? "Übertragung ohne Fehler beendet." : "Übertragung mit Fehlern beendet, siehe Protokoll.", Application.ProductName);
        }

        private void buttonTesten_Click(object sender, EventArgs e)
        {
            List<string> fehlerhaft = DatenfilterTesten();
            // If, say, the Kunde and Beleg queries fail, the message reads "Abfrage fehlerhaft:
            // SelectlineDatenfilterKunde, SelectlineDatenfilterBeleg (siehe Protokoll)".
            MessageBox.Show(fehlerhaft.Count == 0 ? "Alle Abfragen erfolgreich." : "Abfrage fehlerhaft: " + string.Join(", ", fehlerhaft) + " (siehe Protokoll)", Application.ProductName);
        }

        private void buttonArtikelbaum_Click(object sender, EventArgs e)
        {
            ZeigeStatus(Program.Verbinden());
            FormArtikelbaum form = new FormArtikelbaum();
            // The editor is shown modally only when it loaded; otherwise only the message appears.
            if (form.LoadedSuccessfully())
                form.ShowDialog(this);
            else
                MessageBox.Show("Der Artikelbaumeditor kann nicht geladen werden (Artikel oder Kategorien des Shops fehlen).", Application.ProductName);
        }

        private void buttonVerknuepfung_Click(object sender, EventArgs e)
        {
            // The shortcut starts in the program's folder, so a relative settings path is made absolute.
            string strSettings = Convert.ToString(Kommandozeile.getArg("settings", ""));
            // An empty value stays empty, since Path.GetFullPath throws on an empty string.
            new FormShortcut(strSettings == "" ? "" : System.IO.Path.GetFullPath(strSettings)).ShowDialog(this);
        }
    }
}
