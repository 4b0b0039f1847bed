/*
 * Base class for converters that keeps a working directory and a masked file name and combines
 * them into a full path. Its protected helpers turn a file on disk into a sibling file: gzip and
 * encrypt add a ".gz" or ".encrypt" suffix, gunzip and decrypt remove it again and write the
 * result into the working directory. After each step the helper updates the stored file name and
 * deletes the source file unless the "debug" command line argument is true. The compression
 * helpers log the listed I/O exceptions at debug level and swallow them, while the crypto helpers
 * log and rethrow. The stored name must match the file being processed, because the suffix steps
 * only append to it.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using WelviTix.Daten;

namespace WelviTix.Konverter
{
    public class Konverter
    {
        /// <summary>
        /// Every character outside this set becomes "~", e.g. "Bestell Nr 5.xml" becomes
        /// "Bestell~Nr~5.xml".
        /// </summary>
        private const string strZeichenSuche = "[^a-zA-Z_0-9-.]";
        private const string strZeichenErsetze = "~";

        private Enums.Konverter enuModus;
        private string strDatei;
        private string strAblage;

		public Konverter()
		{
		  // Default working directory is the current one, already ending with a backslash as the
		  // Ablage setter requires.
		  this.strAblage = ".\\";
		}

        public Enums.Konverter Modus
        {
            set { this.enuModus = value; }
            get { return this.enuModus; }
        }

        public string Datei
        {
            // Trimmed before masking, so leading and trailing spaces vanish instead of turning
            // into "~".
            set { this.strDatei = System.Text.RegularExpressions.Regex.Replace(value.Trim(), strZeichenSuche, strZeichenErsetze); } 
            get { return this.strDatei; }
        }

        public string Ablage
        {
            set 
            { 
                this.strAblage = value.Trim();
                // An empty or blank value falls back to the current directory, which also keeps
                // the Substring call below from running on an empty string.
                if (this.strAblage == "") {
                    this.strAblage = ".\\";
                }
                // Ensures a trailing backslash so Pfad can simply concatenate, e.g. "C:\out"
                // becomes "C:\out\".
                if (this.strAblage.Substring(this.strAblage.Length - 1) != "\\") { 
                    this.strAblage += "\\"; 
                }
            }
            get { return this.strAblage; }
        }

        public string Pfad
        {
            // Plain concatenation of directory and masked name; before Datei is set this is just
            // the directory.
            get { return this.strAblage + this.strDatei; }
        }

        #region interne Hilfsmethoden

        /// <summary>
        /// Compresses the file into filename + ".gz" and appends ".gz" to Datei, so Pfad points at
        /// the new file only if Datei named the same file before the call.
        /// </summary>
        protected void gzip(string filename) 
        {
            FileStream fsIn = null;
            try {
                fsIn = new FileStream(filename, FileMode.Open);
                FileStream fsOut;
                byte[] byDaten;

                // The whole file is read into memory and the input closed before the output is
                // created.
                byDaten = Funktionen.ReadFullStream(fsIn, 0);
                fsIn.Close();
                fsIn = null;

                fsOut = new FileStream(filename + ".gz", System.IO.FileMode.Create);
                // The gzip stream is told to leave the file stream open, so both are closed
                // separately; closing the gzip stream first flushes the compressed data.
                System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream(fsOut, System.IO.Compression.CompressionMode.Compress, true);
                gzip.Write(byDaten, 0, byDaten.Length);
                gzip.Close();
                fsOut.Close();

                this.Datei += ".gz";

                // With "debug" set to true the uncompressed source file is kept next to the
                // archive.
                if (!Convert.ToBoolean(Kommandozeile.getArg("debug", false))) {
                    System.IO.File.Delete(filename);
                }

            } catch (InvalidDataException) {
                // Each caught exception is only logged and swallowed, so the caller sees no
                // failure; if it occurs before the rename, Datei keeps its old name.
                log.Debug("gzip: The file being read contains invalid data.");
            } catch (FileNotFoundException) {
                log.Debug("gzip: The file specified was not found.");
            } catch (ArgumentException) {
                log.Debug("gzip: path is a zero-length string, contains only white space, or contains one or more invalid characters");
            } catch (PathTooLongException) {
                log.Debug("gzip: The specified path, file name, or both exceed the system-defined maximum length. For example, on Windows-based platforms, paths must be less than 248 characters, and file names must be less than 260 characters.");
            } catch (DirectoryNotFoundException) {
                log.Debug("gzip: The specified path is invalid, such as being on an unmapped drive.");
            } catch (IOException) {
                log.Debug("gzip: An I/O error occurred while opening the file.");
            } catch (UnauthorizedAccessException) {
                log.Debug("gzip: path specified a file that is read-only, the path is a directory, or caller does not have the required permissions.");
            } catch (IndexOutOfRangeException) {
                log.Debug("gzip: You must provide parameters for MyGZIP.");
            } finally {
                // The input stream is set to null after a normal close, so this only closes it
                // when an exception left it open.
                if (fsIn != null) fsIn.Close();
            }
        }
    
        protected void gunzip(string filename)
        {
            // Any file without a ".gz" extension is left untouched, so callers can pass every file
            // through this method.
            if (Path.GetExtension(filename) != ".gz") {
                return;
            }

            FileStream fsIn = null;
            try {
                fsIn = new FileStream(filename, System.IO.FileMode.Open);
                FileStream fsOut;
                System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream(fsIn, System.IO.Compression.CompressionMode.Decompress);
                // The decompressed content is read into memory completely before the output is
                // created.
                byte[] byDaten = Funktionen.ReadFullStream(gzip, 0);

                gzip.Close();
                fsIn.Close();

                // The name loses its ".gz" and is masked again by the Datei setter, e.g.
                // "in\order.xml.gz" becomes "order.xml", written to Ablage and not to the source
                // directory.
                this.Datei = Path.GetFileNameWithoutExtension(filename);

                fsOut = new FileStream(this.Pfad, System.IO.FileMode.Create);
                fsOut.Write(byDaten, 0, byDaten.Length);
                fsOut.Close();

                if (!Convert.ToBoolean(Kommandozeile.getArg("debug", false))) {
                    System.IO.File.Delete(filename);
                }
            } catch (InvalidDataException) {
                log.Debug("gunzip: The file being read contains invalid data.");
            } catch (FileNotFoundException) {
                log.Debug("gunzip: The file specified was not found.");
            } catch (ArgumentException) {
                log.Debug("gunzip: Path is a zero-length string, contains only white space, or contains one or more invalid characters");
            } catch (PathTooLongException) {
                log.Debug("gunzip: The specified path, file name, or both exceed the system-defined maximum length. For example, on Windows-based platforms, paths must be less than 248 characters, and file names must be less than 260 characters.");
            } catch (DirectoryNotFoundException) {
                log.Debug("gunzip: The specified path is invalid, such as being on an unmapped drive.");
            } catch (IOException) {
                log.Debug("gunzip: An I/O error occurred while opening the file.");
            } catch (UnauthorizedAccessException) {
                log.Debug("gunzip: path specified a file that is read-only, the path is a directory, or caller does not have the required permissions.");
            } catch (IndexOutOfRangeException) {
                log.Debug("gunzip: You must provide parameters for MyGZIP.");
            } finally {
                if (fsIn != null) fsIn.Close();
            }
        }
    
        /// <summary>
        /// Encrypts the file with TripleDES into filename + ".encrypt" and appends that suffix to
        /// Datei; decrypt must use the same key, IV and padding to read it back.
        /// </summary>
        protected void encrypt(string filename)
        {
            FileStream fsIn = null;
            FileStream fsOut = null;
            try {
                fsIn = new FileStream(filename, System.IO.FileMode.Open);
                byte[] byDaten;

                byDaten = Funktionen.ReadFullStream(fsIn, 0);
                fsIn.Close();
                fsIn = null;

                fsOut = new FileStream(filename + ".encrypt", System.IO.FileMode.Create);

                System.Security.Cryptography.TripleDESCryptoServiceProvider DES = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
                // The key is given as a hex string in the options; it must decode to 16 or 24
                // bytes, otherwise setting Key throws CryptographicException, which is logged and
                // rethrown.
                DES.Key = Funktionen.HexStringToBytes(Option.GetOption("SyOPSKey"));
                DES.IV = new byte[8];
                DES.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

                System.Security.Cryptography.CryptoStream cryptStream = new System.Security.Cryptography.CryptoStream(fsOut, DES.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
                cryptStream.Write(byDaten, 0, byDaten.Length);
                // Closing the crypto stream writes the final padded block; closing only the file
                // stream would leave it incomplete.
                cryptStream.Close();

                fsOut.Close();

                this.Datei += ".encrypt";

                // As with gzip, the unencrypted source stays only when "debug" is true.
                if (!Convert.ToBoolean(Kommandozeile.getArg("debug", false))) {
                    System.IO.File.Delete(filename);
                }
            } catch (System.Security.Cryptography.CryptographicException ex) {
                log.DebugFormat("encrypt: A Cryptographic error occurred: {0}", ex.Message);
                // Unlike the gzip helpers, crypto and access errors reach the caller after
                // logging.
                throw;
            } catch (UnauthorizedAccessException ex) {
                log.DebugFormat("encrypt: A file access error occurred: {0}", ex.Message);
                throw;
            } finally {
                if (fsIn != null) fsIn.Close();
                // Both streams are closed here if an exception left them open.
                if (fsOut != null) fsOut.Close();
            }
        }

        protected void decrypt(string filename)
        {
            // Files without an ".encrypt" extension are skipped, mirroring gunzip.
            if (Path.GetExtension(filename) != ".encrypt") {
                return;
            }

            FileStream fsIn = null;
            try {
                System.Security.Cryptography.TripleDESCryptoServiceProvider DES = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
                DES.Key = Funktionen.HexStringToBytes(Option.GetOption("SyOPSKey"));
                DES.IV = new byte[8];
                DES.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

                fsIn = new FileStream(filename, System.IO.FileMode.Open);

                System.Security.Cryptography.CryptoStream cryptStream = new System.Security.Cryptography.CryptoStream(fsIn, DES.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Read);
                // The decryptor strips the PKCS7 padding while reading, so the buffer holds
                // exactly the original bytes.
                byte[] byDaten = Funktionen.ReadFullStream(cryptStream, 0);

                cryptStream.Close();
                fsIn.Close();

                // As in gunzip, the suffix is dropped and the plain file is written into Ablage
                // under the masked name.
                this.Datei = Path.GetFileNameWithoutExtension(filename);
                FileStream fsOut = new FileStream(this.Pfad, System.IO.FileMode.Create);
                fsOut.Write(byDaten, 0, byDaten.Length);
                fsOut.Close();

                if (!Convert.ToBoolean(Kommandozeile.getArg("debug", false))) {
                    System.IO.File.Delete(filename);
                }
            } catch (System.Security.Cryptography.CryptographicException ex) {
                log.DebugFormat("decrypt: A Cryptographic error occurred: {0}", ex.Message);
                throw;
            } catch (UnauthorizedAccessException ex) {
                log.DebugFormat("decrypt: A file access error occurred: {0}", ex.Message);
                throw;
            } finally {
                if (fsIn != null) fsIn.Close();
            }

        }

        private static byte[] unpad(byte[] buffer) {
            string str = System.Text.Encoding.ASCII.GetString(buffer);
            str = str.TrimEnd(new char[] {(char)0 });
            buffer = System.Text.Encoding.ASCII.GetBytes(str);
            return buffer;
        }

        #endregion

        #region Statische Methoden
        /// <summary>
        /// Applies the same masking as the Datei setter for callers that need a valid file name
        /// without changing a converter's state.
        /// </summary>
        public static string maskFileName(string name) {
            return System.Text.RegularExpressions.Regex.Replace(name.Trim(), strZeichenSuche, strZeichenErsetze);
        }
        #endregion

        #region Logging
        /// <summary>
        /// One logger for the class, named after its declaring type.
        /// </summary>
        private static readonly log4net.ILog log =
          log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
