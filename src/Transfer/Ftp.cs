/*
 * Uploads files to an FTP server and creates folders there. Each call builds its own request
 * through Anfrage from the server, a path and the stored credentials, in passive mode. An upload
 * reads the whole local file first and logs each transfer.
 */
using System;
using System.IO;
using System.Net;

namespace WelviTix.Transfer
{
    /// <summary>
    /// Uploads files to an FTP server; remote paths are relative to the server's root, e.g.
    /// "dokumente/1000/".
    /// </summary>
    public class Ftp
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private string strServer;
        private NetworkCredential oCredential;

        /// <param name="strServer">host or host:port</param>
        public Ftp(string strServer, string strBenutzer, string strPasswort)
        {
            this.strServer = strServer.TrimEnd('/');
            this.oCredential = new NetworkCredential(strBenutzer, strPasswort);
        }

        private FtpWebRequest Anfrage(string strPfad, string strMethode)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + strServer + "/" + strPfad.TrimStart('/'));
            request.Method = strMethode;
            request.Credentials = oCredential;
            request.UsePassive = true;
            return request;
        }

        /// <summary> Creates the folder; a folder that exists already is no error. </summary>
        public void CreateDirectory(string strPfad)
        {
            try
            {
                Anfrage(strPfad, WebRequestMethods.Ftp.MakeDirectory).GetResponse().Close();
            }
            catch (WebException ex)
            {
                FtpWebResponse response = ex.Response as FtpWebResponse;
                // Only a 550 reply (ActionNotTakenFileUnavailable) counts as an existing folder; a
                // missing response or any other status is rethrown.
                if (response == null || response.StatusCode != FtpStatusCode.ActionNotTakenFileUnavailable)
                    throw;
                response.Close();
            }
        }

        public void Upload(string strDatei, string strZiel)
        {
            FtpWebRequest request = Anfrage(strZiel, WebRequestMethods.Ftp.UploadFile);
            // The whole file is held in memory so that ContentLength can be set before the request
            // stream opens.
            byte[] arrDaten = File.ReadAllBytes(strDatei);
            request.ContentLength = arrDaten.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(arrDaten, 0, arrDaten.Length);
            }
            // The upload only completes when the server's reply is fetched, and closing that reply
            // releases the connection.
            request.GetResponse().Close();
            log.DebugFormat("Upload: {0} -> {1}", strDatei, strZiel);
        }
    }
}
