/*
 * Converts between Amazon envelope messages and the program's own document model in both
 * directions. Beleg fetches order envelopes one after another through the Amazon object and turns
 * every OrderReport message into a Beleg with an invoice address, an optional delivery address,
 * one position per ordered item and an optional shipping position; Report only logs the counts
 * from processing reports. Artikel stores an article list and then builds three feeds in fixed
 * order, product, price and inventory, each of which sets the envelope's message type, adds one
 * message per article and writes the envelope. The Amazon setter must be called before any of
 * these methods, since every path goes through that object.
 */
using System;
using System.Collections.Generic;
using WelviTix.Amazon;
using WelviTix.Daten;

namespace WelviTix.Konverter
{
    public class AmazonKonverter : Konverter
    {
        /// <summary>
        /// Shared between Artikel and the three feed methods; the feeds read it, so they depend on
        /// Artikel having stored a list first.
        /// </summary>
        List<Daten.Daten> artikelListe;
        Amazon.Amazon amazon;

        #region Eigenschaften
        public Amazon.Amazon Amazon
        {
            set { amazon = value; }
        }
        #endregion

        #region Hauptmethoden

		public List<Beleg> Beleg()
        {
            Beleg varBeleg;
            Position varPosition;
            Adresse varAdresse;
            Daten.Daten varDaten;

            List<Beleg> belegliste = new List<Beleg>();

            // Runs as long as GetOrder returns a positive value; only envelopes whose type is
            // OrderReport are converted, every other envelope fetched here is skipped.
            while (amazon.GetOrder() > 0) {
                if (amazon.Envelope.MessageType == AMWS.Envelope.AmazonEnvelopeMessageType.OrderReport) {
                    foreach (AMWS.Envelope.AmazonEnvelopeMessage envelopemsg in amazon.Envelope.Message) {

                        // The cast assumes every message in an OrderReport envelope carries an
                        // OrderReport item; any other item type throws InvalidCastException and
                        // ends the whole run.
                        AMWS.Envelope.OrderReport ordreport = (AMWS.Envelope.OrderReport)envelopemsg.Item;

                        varBeleg = new Beleg();
                        varBeleg.Id = ordreport.AmazonOrderID;
                        varBeleg.Datum = ordreport.OrderDate;
                        string prgrp = Option.GetOption("SelectlinePreisgruppe");
                        // The price group option is used as is only for "L"; any other value gets
                        // a "G" prefix, e.g. "3" becomes "G3". PriceFeed applies the same rule to
                        // find the price entry, so both must be changed together.
                        varBeleg.Preisgruppe = prgrp == "L" ? prgrp : "G" + prgrp;
                        varBeleg.Preistyp = "B";
                        string feldname = "";

                        // The "Frei" block receives buyer e-mail and phone under field names taken
                        // from the options; an empty option name skips that field.
                        varDaten = varBeleg.AddDaten("Frei");
                        if ((feldname = Option.GetOption("AmazonEmail")) != String.Empty) {
                            varDaten.Inhalt.Add(feldname, ordreport.BillingData.BuyerEmailAddress);
                        }
                        if ((feldname = Option.GetOption("AmazonPhoneNumber")) != String.Empty) {
                            varDaten.Inhalt.Add(feldname, ordreport.BillingData.BuyerPhoneNumber);
                        }

                        AMWS.Envelope.AddressType address1 = ordreport.BillingData.Address;
                        AMWS.Envelope.AddressType address2 = ordreport.FulfillmentData.Address;

                        // Without a billing address the fulfillment address takes its place as
                        // invoice address, and no separate delivery address is created.
                        if (address1 == null) {
                            address1 = address2;
                            address2 = null;
                        }

                        // The invoice address "R" is always added with the buyer name, even when
                        // both addresses are null; the other fields are added only when an address
                        // exists.
                        varAdresse = varBeleg.AddAdresse("R");
                        varAdresse.Inhalt.Add("Name", ordreport.BillingData.BuyerName);
                        if (address1 != null) {
                            // With a second address line, the first line goes to "Zusatz" and the
                            // second to "Strasse"; with only one line it goes straight to
                            // "Strasse".
                            if (String.IsNullOrEmpty(address1.AddressFieldTwo)) {
                                varAdresse.Inhalt.Add("Strasse", address1.AddressFieldOne);
                            } else {
                                varAdresse.Inhalt.Add("Zusatz", address1.AddressFieldOne);
                                varAdresse.Inhalt.Add("Strasse", address1.AddressFieldTwo);    
                            }
                            varAdresse.Inhalt.Add("Ort", address1.City);
                            varAdresse.Inhalt.Add("Plz", address1.PostalCode);
                            varAdresse.Inhalt.Add("Land", address1.CountryCode);
                            varAdresse.Inhalt.Add("EMail", ordreport.BillingData.BuyerEmailAddress);
                            varAdresse.Inhalt.Add("Telefon1", ordreport.BillingData.BuyerPhoneNumber);
                        }

                        if (address2 != null) {
                            varAdresse = varBeleg.AddAdresse("L");
                            varAdresse.Inhalt.Add("Name", address2.Name);
                            if (String.IsNullOrEmpty(address2.AddressFieldTwo)) {
                                varAdresse.Inhalt.Add("Strasse", address2.AddressFieldOne);
                            } else {
                                varAdresse.Inhalt.Add("Zusatz", address2.AddressFieldOne);
                                varAdresse.Inhalt.Add("Strasse", address2.AddressFieldTwo);    
                            }
                            varAdresse.Inhalt.Add("Ort", address2.City);
                            varAdresse.Inhalt.Add("Plz", address2.PostalCode);
                            varAdresse.Inhalt.Add("Land", address2.CountryCode);
                        }

                        // Collects the shipping components of all items so a single shipping
                        // position can be added after the loop.
                        double versandsumme = 0.0;

                        foreach (AMWS.Envelope.OrderReportItem item in ordreport.Item) {
                            varPosition = varBeleg.AddPosition();
                            varPosition.Inhalt.Add("Nummer", item.SKU);
                            varPosition.Inhalt.Add("Menge", item.Quantity);
                            varPosition.Inhalt.Add("Bezeichnung", item.Title);

                            foreach (AMWS.Envelope.BuyerPriceComponent itemprice in item.ItemPrice) {
                                if (itemprice.Type == AMWS.Envelope.BuyerPriceComponentType.Principal) {
                                    // The principal component is the total for the line, so the
                                    // unit price is that amount divided by the quantity, e.g.
                                    // 30.00 for quantity 3 gives 10.00; a quantity of zero makes
                                    // the decimal division throw DivideByZeroException.
                                    varPosition.Inhalt.Add("Preis", itemprice.Amount.Value / Convert.ToDecimal(item.Quantity));
                                    try {
                                        // A failure while adding the total is only logged as a
                                        // warning with order, SKU and quantity, and the position
                                        // is kept without it.
                                        varPosition.Inhalt.Add("Gesamtpreis", itemprice.Amount.Value);
                                    } catch {
                                        log.WarnFormat("Gesamtpreis nicht berechenbar: Order {0}, SKU {1}, Quantity {2}", ordreport.AmazonOrderID, item.SKU, item.Quantity);
                                    }
                                }
                                if (itemprice.Type == AMWS.Envelope.BuyerPriceComponentType.Shipping) {
                                    // Shipping amounts are summed as double, e.g. item shipping of
                                    // 2.50 and 1.50 gives 4.00.
                                    versandsumme += Convert.ToDouble(itemprice.Amount.Value); 
                                }
                            }

                        }

                        // The shipping position is added only when a shipping article number is
                        // configured, and then always with quantity 1, even if the sum is 0.
                        if (!String.IsNullOrEmpty(Option.GetOption("BelegVersandartikel"))) {
                            varPosition = varBeleg.AddPosition();
                            varPosition.Inhalt.Add("Nummer", Option.GetOption("BelegVersandartikel"));
                            varPosition.Inhalt.Add("Menge", 1);
                            varPosition.Inhalt.Add("Preis", versandsumme);
                            varPosition.Inhalt.Add("Gesamtpreis", versandsumme);
                        }

                        belegliste.Add(varBeleg);
                    }
                }
            }

            return belegliste;
        }

        public void Report()
        {
			// Mirrors the order loop: fetches status envelopes while GetStatus returns a positive
			// value and handles only ProcessingReport envelopes.
			while (amazon.GetStatus() > 0) {
                if (amazon.Envelope.MessageType == AMWS.Envelope.AmazonEnvelopeMessageType.ProcessingReport) {
                    foreach (AMWS.Envelope.AmazonEnvelopeMessage envelopemsg in amazon.Envelope.Message) {

                        string msgId = envelopemsg.MessageID;
                        // Cast assumes a ProcessingReport item; another item type throws
                        // InvalidCastException.
                        AMWS.Envelope.ProcessingReport report = (AMWS.Envelope.ProcessingReport)envelopemsg.Item;
                        string transId = report.DocumentTransactionID;
                        AMWS.Envelope.ProcessingReportProcessingSummary summary = report.ProcessingSummary;

                        log.InfoFormat("TransactionID: {0}, MessageID: {1}, Status: {2}", transId, msgId, report.StatusCode);
                        log.InfoFormat("Messages processed: {0}", summary.MessagesProcessed);
                        log.InfoFormat("Messages successful: {0}", summary.MessagesSuccessful);
                        // The counts are converted to integers so warnings and errors are logged
                        // only when at least one message is affected.
                        if (Convert.ToInt32(summary.MessagesWithWarning) > 0) {
                            log.WarnFormat("Messages with warning: {0}", summary.MessagesWithWarning);
                        }
                        if (Convert.ToInt32(summary.MessagesWithError) > 0) {
                            log.ErrorFormat("Messages with error: {0}", summary.MessagesWithError);
                        }
                    }
                }
            }
        }

        public void Artikel(List<Daten.Daten> artikelListe)
        {
            // An empty list returns before the list field or the envelope is touched, so no feed
            // is written.
            if (artikelListe.Count == 0) {
                return;
            }

            this.artikelListe = artikelListe;
            // Each feed sets its own message type and writes the envelope itself, so the three
            // calls produce three separate writes in this order.
            this.ProductFeed();
            this.PriceFeed();
            this.InventoryFeed();
        }

        public void Kunde(Daten.Daten varKunde)
        {
        }
        #endregion

        #region individuelle Erstellung
        /// <summary>
        /// Builds the product feed: every article with a product id becomes a product message;
        /// articles without one are logged and skipped, so they are also missing from this feed but
        /// not from the price and inventory feeds.
        /// </summary>
        private void ProductFeed()
        {
            amazon.Envelope.MessageType = AMWS.Envelope.AmazonEnvelopeMessageType.Product;

            foreach (Daten.Daten varArtikel in this.artikelListe) {
                string artikelnr = varArtikel.GetAttribut("Nummer");

                if (varArtikel.GetWert("ProduktId") == "") {
                    log.WarnFormat("Produkt Id fehlt ({0})", artikelnr);
                    continue;
                }

                AMWS.Envelope.Product product = amazon.AddProduct(artikelnr);

                product.StandardProductID = new AMWS.Envelope.StandardProductID();
                // The id type name comes from the options and is parsed into the enum; an unknown
                // name makes Enum.Parse throw ArgumentException.
                product.StandardProductID.Type = (AMWS.Envelope.StandardProductIDType)Enum.Parse(typeof(AMWS.Envelope.StandardProductIDType), Option.GetOption("ProductIdTyp"));
                product.StandardProductID.Value = varArtikel.GetWert("ProduktId");

                // Every product gets the same fixed tax code.
                product.ProductTaxCode = "A_GEN_TAX";

                product.DescriptionData = new AMWS.Envelope.ProductDescriptionData();
                AMWS.Envelope.ProductDescriptionData descr = product.DescriptionData;

                // An article without a German text goes out without title and description.
                descr.Title = Funktionen.NullIfEmpty(varArtikel.GetDaten("Text", "Sprache", "de")?.GetWert("Bezeichnung"));
                descr.Description = Funktionen.NullIfEmpty(varArtikel.GetDaten("Text", "Sprache", "de")?.GetWert("Langtext"));
                descr.Manufacturer = Funktionen.NullIfEmpty(varArtikel.GetWert("Hersteller"));
            }
            // Written once after the loop, so all products go out in one envelope.
            amazon.Write();
        }

        /// <summary>
        /// Builds the price feed: the net price of the configured price group plus the article's
        /// tax rate gives a gross price rounded to two decimals.
        /// </summary>
        public void PriceFeed()
        {
            amazon.Envelope.MessageType = AMWS.Envelope.AmazonEnvelopeMessageType.Price;

            foreach (Daten.Daten varArtikel in this.artikelListe) {
                string artikelnr = varArtikel.GetAttribut("Nummer");
                // A null tax value converts to 0, so the price is then sent unchanged; a
                // non-numeric string throws FormatException.
                double steuer = Convert.ToDouble(varArtikel.GetWert("Steuer"));

                AMWS.Envelope.Price price = amazon.SetPrice(artikelnr);

                price.StandardPrice = new AMWS.Envelope.OverrideCurrencyAmount();
                // The currency name from the options must match an enum member, otherwise
                // Enum.Parse throws ArgumentException.
                price.StandardPrice.currency = (AMWS.Envelope.BaseCurrencyCodeWithDefault)Enum.Parse(typeof(AMWS.Envelope.BaseCurrencyCodeWithDefault), Option.GetOption("Waehrung"));

                string prgrp = Option.GetOption("SelectlinePreisgruppe");
                Daten.Daten varPreis = varArtikel.GetDaten("Preis", "Kennung", prgrp == "L" ? prgrp : "G" + prgrp);
                #region muss brutto sein
                if (prgrp != "L" && varPreis != null) {
                    Convert.ToBoolean(varPreis.GetAttribut("Brutto"));
                }
                #endregion

                if (varPreis != null) {
                    // Gross = net * (1 + rate / 100), e.g. 10.00 at 19 gives 11.90; Decimal.Round
                    // with two decimals rounds midpoints to even.
                    double preis = Convert.ToDouble(varPreis.GetWert("Wert")) * (1.0 + (steuer / 100.0));
                    price.StandardPrice.Value = Decimal.Round(Convert.ToDecimal(preis),2);
                } else {
                    // Without a matching price entry only a warning is logged and the price keeps
                    // its currency but no value is assigned.
                    log.WarnFormat("Preisgruppe nicht vorhanden ({0})", artikelnr);
                }
            }
            amazon.Write();
        }

        /// <summary>
        /// Builds the inventory feed: each article's quantity string is passed as the item of its
        /// inventory message, with no conversion.
        /// </summary>
        public void InventoryFeed()
        {
            amazon.Envelope.MessageType = AMWS.Envelope.AmazonEnvelopeMessageType.Inventory;

            foreach (Daten.Daten varArtikel in this.artikelListe) {
                string artikelnr = varArtikel.GetAttribut("Nummer");

                AMWS.Envelope.Inventory inventory = amazon.SetInventory(artikelnr);
                inventory.Item = varArtikel.GetWert("Menge");
            }
            amazon.Write();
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
