/*
 * Builds a shortcut whose arguments carry the chosen program options. The constructor fills each
 * control from Kommandozeile.getArg, giving a default for each key, and keeps the settings string
 * it was passed. On create, buildArguments collects only the options that differ from their
 * defaults, plus settings when it is not empty. The path picked in the save dialog and that list
 * then go to Funktionen.createDesktopShortcut. Cancel or Escape closes the form.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace WelviTix {
    public partial class FormShortcut : Form {
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private string settings;

		public FormShortcut(string settings) {
        	InitializeComponent();

			this.settings = settings;

			comboBoxChannel.Text = Convert.ToString(Kommandozeile.getArg("channel", Enums.Channel.ELNOREX));
			checkBoxInit.Checked = Convert.ToBoolean(Kommandozeile.getArg("init", false));
			checkBoxTransfer.Checked = Convert.ToBoolean(Kommandozeile.getArg("transfer", false));
			comboBoxLog.Text = Convert.ToString(Kommandozeile.getArg("log", "INFO"));
			checkBoxDebug.Checked = Convert.ToBoolean(Kommandozeile.getArg("debug", false));
			textBoxLogconfig.Text = Convert.ToString(Kommandozeile.getArg("logconfig", "Log.config"));
			textBoxRecords.Text = Convert.ToString(Kommandozeile.getArg("records", "0"));
			comboBoxZip.Text = Convert.ToString(Kommandozeile.getArg("zip", "1"));
			comboBoxKdnrermittlung.Text = Convert.ToString(Kommandozeile.getArg("kdnrermittlung", "auto"));
        }

		private void buttonCancel_Click(object sender, EventArgs e) {
			Close();
		}

		private void FormShortcut_KeyPress(object sender, KeyPressEventArgs e) {
			if (e.KeyChar == (char)Keys.Escape) Close();
		}
		/**
		 * <summary>
		 * Erstellt eine SortedList<string, string> aus den Argumenten, die in die Verknüpfung kommt.
		 * </summary>
		 * <return>SortedList<string, string></return>
		 */
		private SortedList<string, string> buildArguments() {
			var sl = new SortedList<string, string>();
			// Most checks compare against the same default the constructor passes for that key, so
			// default values stay out of the shortcut. SortedList.Add throws on a duplicate key,
			// but each key here is added at most once.
			if (comboBoxChannel.Text != "elnorex") sl.Add("channel", comboBoxChannel.Text);
			if (checkBoxInit.Checked)
				sl.Add("init", "");
			if (checkBoxTransfer.Checked)
				sl.Add("transfer", "");
			if (comboBoxLog.Text != "INFO")
				sl.Add("log", comboBoxLog.Text);
			if (checkBoxDebug.Checked)
				sl.Add("debug", "");
			if (textBoxLogconfig.Text != "Log.config")
				sl.Add("logconfig", textBoxLogconfig.Text);
			// An empty records box counts as the default "0" and adds nothing.
			if (textBoxRecords.Text != "" && textBoxRecords.Text != "0")
				sl.Add("records", textBoxRecords.Text);
			if (comboBoxZip.Text != "1")
				sl.Add("zip", comboBoxZip.Text);
			if (comboBoxKdnrermittlung.Text != "auto")
				sl.Add("kdnrermittlung", comboBoxKdnrermittlung.Text);
			if (settings != "") sl.Add("settings", settings); // du willst settings doch in der Verknüpfung dringend haben
			return sl;
		}

		private void buttonCreate_Click(object sender, EventArgs e) {
			var shortcutName = "";
			// For settings "shop.xml", the suggested name is the product name followed by " -
			// shop".
			if (settings == "")
				shortcutName = string.Format("{0}", Application.ProductName);
			else
				shortcutName = string.Format("{0} - {1}", Application.ProductName, System.IO.Path.GetFileNameWithoutExtension(settings));
			saveFileDialogShortcut.FileName = shortcutName;
			// Choosing an existing .lnk file then gives the link's own path rather than its
			// target's.
			saveFileDialogShortcut.DereferenceLinks = false; // Do not dereference shortcuts on save
			saveFileDialogShortcut.CreatePrompt = false;
			saveFileDialogShortcut.DefaultExt = "lnk";
			saveFileDialogShortcut.AddExtension = true;
			if (saveFileDialogShortcut.ShowDialog() == DialogResult.OK) {
				var shortcutPath = "";
				// If an empty path comes back, no message is shown.
				if ((shortcutPath = Funktionen.createDesktopShortcut(saveFileDialogShortcut.FileName, buildArguments())) != "") {
					MessageBox.Show(string.Format("Verknüpfung ({0}) erstellt!", shortcutPath), Application.ProductName
						, MessageBoxButtons.OK, MessageBoxIcon.Information);
				}

			}
		}
	}
}
