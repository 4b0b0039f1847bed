using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelviTix.Tests
{
    /// <summary>
    /// One environment for all tests, as the program sees it: a temporary folder with a copy of
    /// the sample settings, the Selectline stand-in's database and the Ablage folder; the FTP and
    /// HTTP stand-ins are started on demand.
    /// </summary>
    public static class Umgebung
    {
        public static readonly string Ordner = Path.Combine(Path.GetTempPath(), "shopconnector-" + Guid.NewGuid().ToString("N"));
        public static readonly string Ablage = Path.Combine(Ordner, "ablage");
        public static readonly string Einstellungen = Path.Combine(Ordner, "settings.xml");
        public static readonly string Projekt = ProjektOrdner();

        static Umgebung()
        {
            Directory.CreateDirectory(Ablage);
            Environment.SetEnvironmentVariable("XFAKT_DATENBANK", Path.Combine(Ordner, "xfakt.db"));
            File.Copy(Path.Combine(Projekt, "src", "Settings.xml"), Einstellungen);
            Argumente();
            Option.SetOption("AllgemeinOrdner", Ablage);
            Option.SetOption("FtpServer", "");
        }

        private static string ProjektOrdner()
        {
            string ordner = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(ordner, "stubs", "server.py")))
                ordner = Path.GetDirectoryName(ordner.TrimEnd('/'));
            return ordner;
        }

        /// <summary> Sets the command line to these switches and the test settings. </summary>
        public static void Argumente(params string[] args)
        {
            List<string> liste = new List<string>(args) { "-settings", Einstellungen };
            Kommandozeile.Setze(liste.ToArray());
        }

        /// <summary> Runs a statement on the stand-in's database. </summary>
        public static void Sql(string sql)
        {
            XFakt.OleQuery query = new XFakt.AppClass().CreateQuery("");
            query.SetSqlText(sql);
            query.ExecuteSql();
        }

        /// <summary> The first column of the first row of a query, DBNull when there is none. </summary>
        public static object Wert(string sql)
        {
            XFakt.OleQuery query = new XFakt.AppClass().CreateQuery("");
            query.SetSqlText(sql);
            query.OpenSql();
            query.First();
            return query.GetField(Spalte(sql));
        }

        private static string Spalte(string sql)
        {
            string auswahl = sql.Substring(6, sql.IndexOf(" from ", StringComparison.OrdinalIgnoreCase) - 6).Trim();
            int i = auswahl.LastIndexOf(" as ", StringComparison.OrdinalIgnoreCase);
            return i >= 0 ? auswahl.Substring(i + 4).Trim() : auswahl.Substring(auswahl.LastIndexOf('.') + 1);
        }

        /// <summary> Starts the FTP stand-in into a new folder and points the settings at it. </summary>
        public static string FtpStarten()
        {
            string ordner = Path.Combine(Ordner, "ftp");
            Directory.CreateDirectory(ordner);
            int port = FreierPort();
            Starten("/usr/bin/python3", string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -w -d {1}", port, ordner), port);
            Option.SetOption("FtpServer", "127.0.0.1:" + port);
            return ordner;
        }

        /// <summary>
        /// Starts the HTTP stand-in of the shop and of MWS with these folders for feeds and
        /// order reports, and points the settings at it.
        /// </summary>
        public static void ServerStarten(string feeds, string orders)
        {
            int port = FreierPort();
            Starten("python3", string.Format("{0} --port {1} --feeds {2} --orders {3}", Path.Combine(Projekt, "stubs", "server.py"), port, feeds, orders), port);
            Option.SetOption("AmazonEndpoint", "http://127.0.0.1:" + port + "/");
            Option.SetOption("URLSyAdmin", "http://127.0.0.1:" + port + "/admin");
        }

        private static int FreierPort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void Starten(string programm, string argumente, int port)
        {
            ProcessStartInfo info = new ProcessStartInfo(programm, argumente) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            Process prozess = Process.Start(info);
            prozess.BeginErrorReadLine();
            prozess.BeginOutputReadLine();
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new Exception("Stand-in startet nicht: " + programm + " " + argumente);
        }
    }
}
