using System;
using System.Data;
using System.IO;

namespace WelviTix
{
    /// <summary>
    /// The settings file: table Option (Name, Wert) and the program's other setting tables,
    /// read with DataSet.ReadXml from the path of -settings, else from Settings.xml beside the
    /// program.
    /// </summary>
    public static class Option
    {
        private static DataSet dsEinstellungen;

        public static string Pfad
        {
            get { return Convert.ToString(Kommandozeile.getArg("settings", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.xml"))); }
        }

        /// <summary> All tables of the settings file, read once. </summary>
        public static DataSet Einstellungen
        {
            get
            {
                if (dsEinstellungen == null)
                {
                    dsEinstellungen = new DataSet("Einstellungen");
                    dsEinstellungen.ReadXml(Pfad);
                }
                return dsEinstellungen;
            }
        }

        public static string GetOption(string strName)
        {
            return GetOption(strName, "");
        }

        public static string GetOption(string strName, string strStandard)
        {
            DataRow drOption = Finde(strName);
            return drOption == null ? strStandard : Convert.ToString(drOption["Wert"]);
        }

        /// <summary> Sets an option and writes the settings file back. </summary>
        public static void SetOption(string strName, string strWert)
        {
            DataRow drOption = Finde(strName);
            if (drOption == null)
                Einstellungen.Tables["Option"].Rows.Add(strName, strWert);
            else
                drOption["Wert"] = strWert;
            Einstellungen.WriteXml(Pfad);
        }

        private static DataRow Finde(string strName)
        {
            DataTable dtOption = Einstellungen.Tables["Option"];
            if (dtOption == null)
                return null;
            foreach (DataRow drOption in dtOption.Rows)
            {
                if (Convert.ToString(drOption["Name"]) == strName)
                    return drOption;
            }
            return null;
        }
    }
}
