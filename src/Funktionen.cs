using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace WelviTix
{
    /// <summary>
    /// Small helpers shared by all parts.
    /// </summary>
    public static class Funktionen
    {
        /// <summary> Joins the items with the separator. </summary>
        public static string Implode(string strTrenner, IEnumerable arrListe)
        {
            return Implode(strTrenner, arrListe, "");
        }

        /// <summary> Joins the items with the separator, each one between the quote. </summary>
        public static string Implode(string strTrenner, IEnumerable arrListe, string strQuote)
        {
            List<string> arrTeile = new List<string>();
            foreach (object varItem in arrListe)
                arrTeile.Add(strQuote + Convert.ToString(varItem) + strQuote);
            return string.Join(strTrenner, arrTeile);
        }

        /// <summary> Splits at any of the separator characters, leaving out empty parts. </summary>
        public static ArrayList Explode(string strTrenner, string strText)
        {
            return new ArrayList(strText.Split(strTrenner.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Reads a set of parameters "Feld=Name;Feld2=Name2" (also separated by line breaks) into
        /// field -> name; a field without "=" keeps its own name.
        /// </summary>
        public static SortedList<string, string> ParametersatzVerarbeiten(string strParameter)
        {
            SortedList<string, string> arrParameter = new SortedList<string, string>();
            foreach (string strEintrag in Explode(";\r\n", strParameter))
            {
                string[] arrTeile = strEintrag.Split(new char[] { '=' }, 2);
                string strFeld = arrTeile[0].Trim();
                if (strFeld != "")
                    arrParameter[strFeld] = arrTeile.Length > 1 ? arrTeile[1].Trim() : strFeld;
            }
            return arrParameter;
        }

        public static ArrayList SortedList2ArrayList(IEnumerable arrListe)
        {
            ArrayList arr = new ArrayList();
            foreach (object varItem in arrListe)
                arr.Add(varItem);
            return arr;
        }

        /// <summary> Reads a stream to its end; the length is a first guess of its size. </summary>
        public static byte[] ReadFullStream(Stream stream, int intLaenge)
        {
            using (MemoryStream ms = new MemoryStream(Math.Max(intLaenge, 0)))
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public static void CursorWechseln(Cursor cursor)
        {
            Cursor.Current = cursor;
        }

        public static string NullIfEmpty(string strWert)
        {
            return string.IsNullOrEmpty(strWert) ? null : strWert;
        }

        public static string BytesToHexString(byte[] arrBytes)
        {
            return BitConverter.ToString(arrBytes).Replace("-", "");
        }

        public static byte[] HexStringToBytes(string strHex)
        {
            byte[] arrBytes = new byte[strHex.Length / 2];
            for (int i = 0; i < arrBytes.Length; i++)
                arrBytes[i] = Convert.ToByte(strHex.Substring(i * 2, 2), 16);
            return arrBytes;
        }

        /// <summary>
        /// Creates a shortcut that starts the running program with the arguments, written in the
        /// form that Kommandozeile reads. Returns the shortcut's path.
        /// </summary>
        public static string createDesktopShortcut(string strPfad, SortedList<string, string> arrArgumente)
        {
            List<string> arrTeile = new List<string>();
            foreach (KeyValuePair<string, string> item in arrArgumente)
            {
                arrTeile.Add("-" + item.Key);
                if (item.Value != "")
                    arrTeile.Add(item.Value.Contains(" ") ? "\"" + item.Value + "\"" : item.Value);
            }
            string strProgramm = Application.ExecutablePath;
            IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(strPfad);
            shortcut.TargetPath = strProgramm;
            shortcut.Arguments = string.Join(" ", arrTeile);
            shortcut.WorkingDirectory = Path.GetDirectoryName(strProgramm);
            shortcut.Save();
            return shortcut.FullName;
        }
    }
}
