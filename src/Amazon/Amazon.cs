/*
 * Talks to Amazon MWS through signed HTTP POST requests: it reads unacknowledged order reports and
 * feed processing reports into an envelope, and builds and submits product, price and inventory
 * feeds. Each call passes through Parameter, which collects the sorted request parameters, then
 * Senden, which signs and posts them and returns the raw answer or null, then Xml or Lesen, which
 * parse that answer. All of them share the one envelope field: AddProduct, SetPrice and
 * SetInventory append messages to it, Write sends and replaces it, and GetOrder and GetStatus
 * overwrite it with what they read. Failures are logged and flagged in Fehler instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace WelviTix.Amazon
{
    /// <summary>
    /// Client for Amazon MWS (Feeds and Reports API 2009-01-01): reads order reports, sends product,
    /// price and inventory feeds and reads their processing reports. Envelope holds the envelope
    /// read last or the feed being built.
    /// </summary>
    public class Amazon
    {
        private const string cVersion = "2009-01-01";
        /// <summary>
        /// Written into the Header of every new envelope by NeuerEnvelope.
        /// </summary>
        private const string cDocumentVersion = "1.01";

        /// <summary>
        /// Maps an envelope's MessageType to the FeedType that SubmitFeed needs; Write refuses any
        /// MessageType not listed here, so a new kind of feed needs an entry.
        /// </summary>
        private static readonly Dictionary<AMWS.Envelope.AmazonEnvelopeMessageType, string> feedTypen = new Dictionary<AMWS.Envelope.AmazonEnvelopeMessageType, string> {
            { AMWS.Envelope.AmazonEnvelopeMessageType.Product, "_POST_PRODUCT_DATA_" },
            { AMWS.Envelope.AmazonEnvelopeMessageType.Price, "_POST_PRODUCT_PRICING_DATA_" },
            { AMWS.Envelope.AmazonEnvelopeMessageType.Inventory, "_POST_INVENTORY_AVAILABILITY_DATA_" },
        };
        /// <summary>
        /// Built once and shared, because building an XmlSerializer for a type is costly; it both
        /// writes feeds and reads reports.
        /// </summary>
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(AMWS.Envelope.AmazonEnvelope));

        private string strEndpoint;
        private string strMerchantId;
        private string strMarketplaceId;
        private string strAccessKeyId;
        private string strSecretKey;

        /// <summary>
        /// Set only by NeuerEnvelope and Lesen, and both leave Message as a non-null array, so code
        /// that reads Message.Length does not need a null check.
        /// </summary>
        private AMWS.Envelope.AmazonEnvelope envelope;
        /// <summary> FeedSubmissionIds of this run whose processing report is not read yet </summary>
        private List<string> feedIds = new List<string>();
        /// <summary> order reports taken in this run, so a report that fails is not taken again </summary>
        private HashSet<string> reportIds = new HashSet<string>();
        /// <summary>
        /// Running counts returned by GetOrder and GetStatus; they are never reset, so the number
        /// returned counts every report read by this instance.
        /// </summary>
        private int anzahlOrder;
        private int anzahlStatus;

        public Amazon()
        {
            strEndpoint = Option.GetOption("AmazonEndpoint");
            strMerchantId = Option.GetOption("AmazonMerchantId");
            strMarketplaceId = Option.GetOption("AmazonMarketplaceId");
            strAccessKeyId = Option.GetOption("AmazonAccessKeyId");
            strSecretKey = Option.GetOption("AmazonSecretKey");
            // Gives Envelope an empty feed from the start, so messages can be added right after
            // construction.
            NeuerEnvelope();
        }

        public AMWS.Envelope.AmazonEnvelope Envelope
        {
            get { return envelope; }
        }

        /// <summary> Set when an MWS call failed or its answer or report could not be read </summary>
        public bool Fehler { get; set; }

        #region Berichte lesen
        /// <summary>
        /// Reads the next unacknowledged order report into Envelope and acknowledges it.
        /// Returns the number of reports read so far, 0 when none is left.
        /// </summary>
        public int GetOrder()
        {
            XmlDocument liste;
            // Asks again for the list of unacknowledged order reports on each pass, so the next
            // pass can move on to another report when reading or acknowledging one fails; a failed
            // list request ends the loop.
            while ((liste = Xml(Senden(Parameter("GetReportList", "ReportTypeList.Type.1", "_GET_ORDERS_DATA_", "Acknowledged", "false"), null))) != null) {
                string reportId = null;
                foreach (XmlNode node in liste.SelectNodes("//*[local-name()='ReportInfo']/*[local-name()='ReportId']")) {
                    // HashSet.Add returns false for an id already taken in this run, so the first
                    // id not yet tried is chosen.
                    if (reportIds.Add(node.InnerText)) {
                        reportId = node.InnerText;
                        break;
                    }
                }
                // Every listed report has already been tried in this run, so nothing new is left
                // to read.
                if (reportId == null) {
                    break;
                }
                // Only an acknowledged report is handed on; one that is not stays for the next run.
                if (Lesen(Senden(Parameter("GetReport", "ReportId", reportId), null), "Report " + reportId)
                    && Xml(Senden(Parameter("UpdateReportAcknowledgements", "ReportIdList.Id.1", reportId, "Acknowledged", "true"), null)) != null) {
                    // Message.Length cannot throw here, because Lesen replaces a missing Message
                    // with an empty array.
                    log.InfoFormat("Report {0} gelesen und bestätigt ({1} Nachrichten)", reportId, envelope.Message.Length);
                    return ++anzahlOrder;
                }
            }
            // Leaves an empty envelope, so a caller that reads Envelope after a 0 does not see the
            // last report again.
            NeuerEnvelope();
            return 0;
        }

        /// <summary>
        /// Reads the processing report of the next feed sent in this run into Envelope.
        /// Returns the number of reports read so far, 0 when all are read.
        /// </summary>
        public int GetStatus()
        {
            while (feedIds.Count > 0) {
                string feedId = feedIds[0];
                // The id is dropped before it is read, so a feed whose report cannot be read is
                // not tried again in this run.
                feedIds.RemoveAt(0);
                if (Lesen(Senden(Parameter("GetFeedSubmissionResult", "FeedSubmissionId", feedId), null), "Feed " + feedId)) {
                    return ++anzahlStatus;
                }
            }
            NeuerEnvelope();
            return 0;
        }
        #endregion

        #region Feeds schreiben
        public AMWS.Envelope.Product AddProduct(string sku)
        {
            AMWS.Envelope.Product product = new AMWS.Envelope.Product();
            product.SKU = sku;
            // Returns the same object that now sits in the envelope, so the caller fills in the
            // remaining fields through this reference before calling Write.
            return Nachricht(product);
        }

        public AMWS.Envelope.Price SetPrice(string sku)
        {
            AMWS.Envelope.Price price = new AMWS.Envelope.Price();
            price.SKU = sku;
            return Nachricht(price);
        }

        public AMWS.Envelope.Inventory SetInventory(string sku)
        {
            AMWS.Envelope.Inventory inventory = new AMWS.Envelope.Inventory();
            inventory.SKU = sku;
            return Nachricht(inventory);
        }

        /// <summary>
        /// Sends the envelope as a feed of its MessageType and starts a new one. An envelope
        /// without messages is not sent.
        /// </summary>
        public void Write()
        {
            AMWS.Envelope.AmazonEnvelope feed = envelope;
            // The envelope is replaced before sending, so later messages go into a new envelope
            // even when this feed is skipped or fails; the messages of a feed that failed are not
            // kept.
            NeuerEnvelope();
            string feedType;
            if (feed.Message == null || feed.Message.Length == 0) {
                log.InfoFormat("Feed {0} ohne Nachrichten, nicht gesendet", feed.MessageType);
                return;
            }
            if (!feedTypen.TryGetValue(feed.MessageType, out feedType)) {
                log.ErrorFormat("Kein Feed für {0}", feed.MessageType);
                Fehler = true;
                return;
            }

            MemoryStream ms = new MemoryStream();
            // No byte order mark is written, so the bytes hashed below are exactly the bytes
            // posted as the body.
            using (XmlWriter writer = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true })) {
                serializer.Serialize(writer, feed);
            }
            byte[] daten = ms.ToArray();
            string md5;
            using (MD5 hash = MD5.Create()) {
                // This hash is sent twice: as the signed ContentMD5Value parameter and as the
                // Content-MD5 header set in Senden.
                md5 = Convert.ToBase64String(hash.ComputeHash(daten));
            }

            // Passing the bytes makes Senden put the parameters into the URL and post the feed as
            // the body.
            XmlDocument antwort = Xml(Senden(Parameter("SubmitFeed", "FeedType", feedType, "MarketplaceIdList.Id.1", strMarketplaceId, "PurgeAndReplace", "false", "ContentMD5Value", md5), daten));
            XmlNode id = antwort == null ? null : antwort.SelectSingleNode("//*[local-name()='FeedSubmissionId']");
            if (id == null) {
                log.ErrorFormat("Feed {0} nicht gesendet", feedType);
                Fehler = true;
                return;
            }
            // Queued here so that GetStatus later fetches this feed's processing report.
            feedIds.Add(id.InnerText);
            log.InfoFormat("Feed {0} gesendet: FeedSubmissionId {1}, {2} Nachrichten", feedType, id.InnerText, feed.Message.Length);
        }
        #endregion

        #region interne Hilfsmethoden
        private void NeuerEnvelope()
        {
            envelope = new AMWS.Envelope.AmazonEnvelope();
            envelope.Header = new AMWS.Envelope.Header();
            envelope.Header.DocumentVersion = cDocumentVersion;
            envelope.Header.MerchantIdentifier = strMerchantId;
            envelope.Message = new AMWS.Envelope.AmazonEnvelopeMessage[0];
        }

        private T Nachricht<T>(T item)
        {
            // Message may have been set to null through Envelope, so null counts as an empty
            // array.
            AMWS.Envelope.AmazonEnvelopeMessage[] messages = envelope.Message ?? new AMWS.Envelope.AmazonEnvelopeMessage[0];
            Array.Resize(ref messages, messages.Length + 1);
            AMWS.Envelope.AmazonEnvelopeMessage message = new AMWS.Envelope.AmazonEnvelopeMessage();
            // MessageID is the message's 1-based position: the first message gets "1", the third
            // gets "3".
            message.MessageID = messages.Length.ToString();
            message.OperationType = AMWS.Envelope.AmazonEnvelopeMessageOperationType.Update;
            message.OperationTypeSpecified = true;
            message.Item = item;
            messages[messages.Length - 1] = message;
            envelope.Message = messages;
            return item;
        }

        /// <summary> Reads an envelope into Envelope; false (and logged) when it is no envelope </summary>
        private bool Lesen(byte[] daten, string was)
        {
            // Null means Senden has already failed and logged, so nothing more is logged here.
            if (daten == null) {
                return false;
            }
            try {
                AMWS.Envelope.AmazonEnvelope gelesen = (AMWS.Envelope.AmazonEnvelope)serializer.Deserialize(new MemoryStream(daten));
                if (gelesen.Message == null) {
                    gelesen.Message = new AMWS.Envelope.AmazonEnvelopeMessage[0];
                }
                envelope = gelesen;
                return true;
            } catch (Exception ex) {
                // XmlSerializer wraps parse errors in an InvalidOperationException, and the inner
                // exception holds the useful detail.
                log.ErrorFormat("{0} nicht lesbar: {1}", was, ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                Fehler = true;
                return false;
            }
        }

        private XmlDocument Xml(byte[] daten)
        {
            if (daten == null) {
                return null;
            }
            try {
                XmlDocument doc = new XmlDocument();
                doc.Load(new MemoryStream(daten));
                return doc;
            } catch (XmlException ex) {
                log.ErrorFormat("Antwort nicht lesbar: {0}", ex.Message);
                Fehler = true;
                return null;
            }
        }

        private SortedDictionary<string, string> Parameter(string action, params string[] weitere)
        {
            // Signature version 2 signs the parameters sorted by byte order, which the ordinal
            // comparer gives; a culture-aware sort could order keys differently and break the
            // signature.
            SortedDictionary<string, string> param = new SortedDictionary<string, string>(StringComparer.Ordinal);
            param["AWSAccessKeyId"] = strAccessKeyId;
            param["Action"] = action;
            param["Merchant"] = strMerchantId;
            param["SignatureMethod"] = "HmacSHA256";
            param["SignatureVersion"] = "2";
            // UTC with a literal Z suffix, formatted with the invariant culture so local settings
            // cannot change the digits.
            param["Timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
            param["Version"] = cVersion;
            // The extra arguments are name/value pairs; a trailing name without a value is
            // ignored. Example: ("GetReport", "ReportId", "42") sets ReportId=42.
            for (int i = 0; i + 1 < weitere.Length; i += 2) {
                param[weitere[i]] = weitere[i + 1];
            }
            return param;
        }

        /// <summary>
        /// Signs the request (signature version 2) and posts it: a feed in the body with the
        /// parameters in the query, otherwise the parameters as form. Returns the answer, or null
        /// (logs the MWS error and sets Fehler) on failure.
        /// </summary>
        private byte[] Senden(SortedDictionary<string, string> param, byte[] feed)
        {
            try {
                Uri uri = new Uri(strEndpoint);
                StringBuilder query = new StringBuilder();
                foreach (KeyValuePair<string, string> kvp in param) {
                    // Uri.EscapeDataString percent-encodes every character outside the unreserved
                    // set, which the signing scheme requires of names and values.
                    query.Append(query.Length > 0 ? "&" : "").Append(Uri.EscapeDataString(kvp.Key)).Append('=').Append(Uri.EscapeDataString(kvp.Value));
                }
                // String to sign: method, lowercase host with any non-default port, path and the
                // encoded query, joined by newlines.
                string zeichen = String.Format("POST\n{0}\n{1}\n{2}", uri.Host.ToLowerInvariant() + (uri.IsDefaultPort ? "" : ":" + uri.Port), uri.AbsolutePath, query);
                using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(strSecretKey))) {
                    // Signature is appended only after signing, since it cannot be part of the
                    // string it signs.
                    query.Append("&Signature=").Append(Uri.EscapeDataString(Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(zeichen)))));
                }
                // A feed takes the query into the URL and keeps the body for the XML; any other
                // call posts to the bare path with the query as form body.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri.GetLeftPart(UriPartial.Path) + (feed != null ? "?" + query : ""));
                request.Method = "POST";
                request.UserAgent = "Shopconnector/3.5 (Language=C#)";
                // Sends the body at once, without first waiting for a 100-Continue answer.
                request.ServicePoint.Expect100Continue = false;
                byte[] body = feed ?? Encoding.UTF8.GetBytes(query.ToString());
                if (feed != null) {
                    request.ContentType = "text/xml";
                    // A caller that passes a feed must have ContentMD5Value in param; otherwise
                    // this lookup throws and the call fails through the general catch.
                    request.Headers.Add("Content-MD5", param["ContentMD5Value"]);
                } else {
                    request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
                }
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream()) {
                    stream.Write(body, 0, body.Length);
                }
                using (WebResponse response = request.GetResponse()) {
                    return Funktionen.ReadFullStream(response.GetResponseStream(), 0);
                }
            } catch (WebException webex) {
                string fehler = webex.Message;
                if (webex.Response != null) {
                    // MWS returns an XML error body with the failure status; its Error Code and
                    // Message are added to the log line when present.
                    XmlDocument doc = Xml(Funktionen.ReadFullStream(webex.Response.GetResponseStream(), 0));
                    XmlNode code = doc == null ? null : doc.SelectSingleNode("//*[local-name()='Error']/*[local-name()='Code']");
                    XmlNode message = doc == null ? null : doc.SelectSingleNode("//*[local-name()='Error']/*[local-name()='Message']");
                    if (code != null) {
                        fehler = String.Format("{0} ({1}: {2})", fehler, code.InnerText, message == null ? "" : message.InnerText);
                    }
                }
                log.ErrorFormat("MWS {0}: {1}", param["Action"], fehler);
            } catch (Exception ex) {
                log.ErrorFormat("MWS {0}: {1}", param["Action"], ex.Message);
            }
            // Both catch branches end here, so any failure flags Fehler and returns null for the
            // callers to test.
            Fehler = true;
            return null;
        }
        #endregion

        #region Logging
        private static readonly log4net.ILog log =
          log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
