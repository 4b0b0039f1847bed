/*
 * Converts between the XML file at Pfad and Daten objects. Beleg undoes the output steps,
 * decrypting and then unzipping, and streams the file with an XmlReader. The recursive ReadXmlNode
 * then builds a Daten.Beleg with its addresses, payments, positions and free data, sharing the
 * Beleg and the current Position through fields. Artikel and Kunde go the other way through write,
 * which emits a wrapped tree with the recursive WriteXmlNode and then gzips and optionally
 * encrypts the file. Write serializes any object with XmlSerializer and applies neither step.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using log4net;

namespace WelviTix.Konverter
{
	public class Xml : Konverter
	{
		static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Set by Beleg before parsing and filled by every recursive ReadXmlNode call, which is why
		/// it is a field and not a local.
		/// </summary>
		private Daten.Beleg oBeleg;
		/// <summary>
		/// The most recently added position; a PositionFrei block, parsed in its own recursive
		/// call, attaches its data to this one.
		/// </summary>
		private Daten.Position oPosition;
		/// <summary>
		/// Matches a low surrogate with no high surrogate before it, a high surrogate with no low
		/// surrogate after it, control characters other than tab, line feed and carriage return,
		/// the range 0x7F to 0x9F, and U+FEFF, U+FFFE and U+FFFF.
		/// </summary>
		private static System.Text.RegularExpressions.Regex _invalidXMLChars = new System.Text.RegularExpressions.Regex(
			@"(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]" +
			@"|[\uD800-\uDBFF](?![\uDC00-\uDFFF])" +
			@"|[\x00-\x08\x0B\x0C\x0E-\x1F\x7F-\x9F\uFEFF\uFFFE\uFFFF]",
			System.Text.RegularExpressions.RegexOptions.Compiled);

		public Xml()
		{
		}

		public Daten.Beleg Beleg()
		{
			XmlReader oDaten = null;
			try {
				// Reverses write's order: write gzips and then encrypts, so reading decrypts first
				// and then unzips, both in place at Pfad.
				decrypt(Pfad);
				gunzip(Pfad);
				XmlReaderSettings oSettings = new XmlReaderSettings();
				// Fragment conformance lets the reader accept input that is not one well-formed
				// document, such as several top-level nodes.
				oSettings.ConformanceLevel = ConformanceLevel.Fragment;
				oSettings.IgnoreWhitespace = true;
				oSettings.IgnoreComments = true;
				oDaten = XmlReader.Create(Pfad, oSettings);
				oBeleg = new Daten.Beleg();
				// ReadSubtree gives a reader in which this Beleg element is at depth 0, the depth
				// scheme ReadXmlNode relies on.
				oDaten.ReadToFollowing("Beleg");
				ReadXmlNode(oDaten.ReadSubtree());
				// Closed before the delete so the file is no longer held open by the reader.
				oDaten.Close();
				//Wenn Debugging: nicht Löschen
				if (Convert.ToBoolean(Kommandozeile.getArg("debug", false)) == false)
					File.Delete(Pfad);
				return oBeleg;
			}
			catch (UnauthorizedAccessException e)
			{
				log.DebugFormat("Beleg: A file access error occurred: {0}", e.Message);
			}
			catch (Exception e)
			{
				log.Debug(e.Message + Environment.NewLine + e.StackTrace);
			}
			finally
			{
				// Also on a parse error, so the file can be read or removed later.
				if (oDaten != null) oDaten.Close();
			}
			// Any exception, including a parse error or a repeated field name, is logged at debug
			// level only and the caller gets null.
			return null;
		}

		/// <summary>
		/// Parses one element subtree: depth 0 is the element itself, depth 1 its fields or nested
		/// blocks, and depth 2 the field text. Each call fills one object's Inhalt with its own
		/// field list.
		/// </summary>
		private SortedList ReadXmlNode(XmlReader xmlDaten)
		{
			SortedList oAll = new SortedList();
			SortedList oAtts = new SortedList();
			// Field name to text; SortedList.Add throws on a repeated key, so the same field name
			// twice in one element aborts parsing.
			SortedList oDaten = new SortedList();
			string sMaster = "";
			string sLastNode = "";
			string sText = "";
			Daten.Adresse oAdresse = null;
			Daten.Zahlung oZahlung = null;
			Daten.Daten oSonst = null;

			while (xmlDaten.Read())
			{
				switch (xmlDaten.NodeType)
				{
					case XmlNodeType.Element:
						if (xmlDaten.Depth == 0)
						{
							sMaster = xmlDaten.Name;
							if (xmlDaten.HasAttributes)
								while (xmlDaten.MoveToNextAttribute())
									oAtts.Add(xmlDaten.Name, xmlDaten.Value);
							switch (sMaster)
							{
								case "Beleg":
									// Convert.ToString turns a missing attribute into an empty
									// string rather than null.
									oBeleg.Id = Convert.ToString(oAtts["Id"]);
									oBeleg.Datum = Convert.ToDateTime(oAtts["Datum"]);
									oBeleg.Preistyp = Convert.ToString(oAtts["Preistyp"]);
									oBeleg.Preisgruppe = Convert.ToString(oAtts["Preisgruppe"]);
									oBeleg.Rabattgruppe = Convert.ToString(oAtts["Rabattgruppe"]);
									// Parsed with the invariant culture, so 2.5 is read as 2.5
									// whatever the system locale; NaN marks an absent discount.
									if (oAtts["Belegrabatt"] != null)
										oBeleg.Belegrabatt = Convert.ToDouble(oAtts["Belegrabatt"], CultureInfo.InvariantCulture);
									else
										oBeleg.Belegrabatt = double.NaN;
									oBeleg.Waehrung = Convert.ToString(oAtts["Waehrung"]);
									break;
								case "Adresse":
									oAdresse = oBeleg.AddAdresse(Convert.ToString(oAtts["Typ"]));
									break;
								case "Zahlung":
									oZahlung = oBeleg.AddZahlung(Convert.ToString(oAtts["Typ"]));
									break;
								case "Position":
									oPosition = oBeleg.AddPosition();
									oPosition.Typ = Convert.ToString(oAtts["Typ"]);
									break;
								case "DatenFrei":
									oSonst = oBeleg.AddDaten("Frei");
									break;
								case "PositionFrei":
									oSonst = oPosition.AddDaten("Frei");
									break;
							}
						}
						// After the attribute loop the reader sits on the last attribute, whose
						// depth is 1; the node type check keeps that attribute from being taken as
						// a field.
						if(xmlDaten.Depth == 1 && xmlDaten.NodeType != XmlNodeType.Attribute)
						{
							sLastNode = xmlDaten.Name;
							switch (sLastNode)
							{
								case "Adresse":
								case "Position":
								case "Zahlung":
								case "DatenFrei":
								case "PositionFrei":
									// A fresh call with its own locals parses the nested block, in
									// which that block's element is at depth 0.
									ReadXmlNode(xmlDaten.ReadSubtree());
									break;
								default:
									// An empty element such as <Feld/> has no text node and no end
									// node, so its empty value is recorded here.
									if (xmlDaten.IsEmptyElement)
										oDaten.Add(sLastNode, "");
									break;
							}
						}
						break;
					case XmlNodeType.Text:
					case XmlNodeType.CDATA:
						if(xmlDaten.Depth == 2)
						{
							// ReadContentAsString leaves the reader on the field's end tag, which
							// the loop's next Read steps over, so the depth-1 EndElement branch
							// below is skipped for fields that had text.
							sText = xmlDaten.ReadContentAsString();
							oDaten.Add(sLastNode, sText);
						}
						break;
					case XmlNodeType.EndElement:
						// At the end of the block element, the collected fields become the Inhalt
						// of the object created at its start.
						if (xmlDaten.Depth == 0)
						{
							switch (sMaster)
							{
								case "Beleg":
									oBeleg.Inhalt = oDaten;
									break;
								case "Adresse":
									oAdresse.Inhalt = oDaten;
									break;
								case "Zahlung":
									oZahlung.Inhalt = oDaten;
									break;
								case "Position":
									oPosition.Inhalt = oDaten;
									break;
								case "DatenFrei":
								case "PositionFrei":
									oSonst.Inhalt = oDaten;
									break;
							}
						}
						// Reached by a field written as an open and a close tag with nothing
						// between, which gets an empty value.
						if(xmlDaten.Depth == 1)
							oDaten.Add(sLastNode,"");
						break;
					case XmlNodeType.Attribute:
						break;
				}
			}
			oAll.Add("Attribut", oAtts);
			oAll.Add("Daten", oDaten);
			return oAll;
		}

		/// <summary>
		/// Writes one node with its attributes, then either its Wert as text or, when Wert is null,
		/// each child recursively. A node with an empty name is skipped together with all its
		/// children.
		/// </summary>
		private void WriteXmlNode(XmlWriter writer, Daten.Daten varDaten)
		{
			if (varDaten.Name == "")
				return;
			writer.WriteStartElement(varDaten.Name);
			foreach (string strAttributName in varDaten.Attribute.Keys)
			{
				writer.WriteAttributeString(strAttributName, varDaten.GetAttribut(strAttributName));
			}
			if (varDaten.Wert != null)
				writer.WriteString(RemoveInvalidXMLChars(Convert.ToString(varDaten.Wert, NumberFormatInfo.InvariantInfo)));
			else
				foreach (Daten.Daten datWert in varDaten.Elemente)
				{
					WriteXmlNode(writer, datWert);
				}
			writer.WriteEndElement();
		}

		public void Artikel(Daten.Daten varArtikel)
		{
			write("artikel", varArtikel);
		}

		public void Kunde(Daten.Daten varKunde)
		{
			write("kunde", varKunde);
		}

		/// <summary>
		/// Recreates the file at Pfad with a root ElnoRex element, a Sortiment or Kundengruppe
		/// wrapper, then the data.
		/// </summary>
		private void write(string typ, Daten.Daten daten)
		{
			XmlWriterSettings oSettings = new XmlWriterSettings();
			oSettings.Indent = true;
			FileStream oFile = null;
			try
			{
				StreamWriter streamWriter = null;
				// FileMode.Create replaces any existing file at Pfad.
				oFile = File.Open(Pfad, FileMode.Create);
				streamWriter = new StreamWriter(oFile);

				XmlWriter writer = XmlWriter.Create(streamWriter, oSettings);
				writer.WriteStartElement("ElnoRex");
				// The version comes from the running assembly's file version attribute.
				writer.WriteAttributeString("Version", Reflection.GetAttribute<AssemblyFileVersionAttribute>(Assembly.GetExecutingAssembly(), false).Version);
				writer.WriteAttributeString("Typ", typ);
				// Any other typ gets no wrapper element. The ElnoRex and wrapper elements are
				// never ended explicitly; closing the XmlWriter closes them.
				switch (typ)
				{
					case "artikel":
						writer.WriteStartElement("Sortiment");
						writer.WriteAttributeString("Nummer", Option.GetOption("AttributSortiment"));
						break;
					case "kunde":
						writer.WriteStartElement("Kundengruppe");
						writer.WriteAttributeString("Nummer", Option.GetOption("AttributKundengruppe"));
						break;
				}
				WriteXmlNode(writer, daten);
				writer.Flush();
				// The writers and the stream are closed before gzip and encrypt run, because both
				// work on the finished file at Pfad.
				writer.Close();
				streamWriter.Close();
				oFile.Close();
				// Compression is on unless the zip argument is given as something other than 1.
				if (Kommandozeile.getArg("zip", "1").ToString() == "1")
					gzip(Pfad);
				// Encryption runs only when the SyOPSKey option is non-empty.
				if (Option.GetOption("SyOPSKey") != "")
					encrypt(Pfad);
			}
			catch (UnauthorizedAccessException e)
			{
				log.ErrorFormat("write: A file access error occurred: {0}", e.Message);
				// The original exception is only logged; the caller sees a new exception with a
				// fixed message.
				throw new Exception("XML Datei kann nicht erzeugt werden.");
			}
			catch (Exception e)
			{
				log.ErrorFormat("write: {0}", e.Message);
				throw new Exception("XML Datei kann nicht erzeugt werden.");
			}
			finally
			{
				// Releases the file also when writing failed.
				if (oFile != null) oFile.Close();
			}
		}

		/// <summary>
		/// Serializes with XmlSerializer for the given type. No compression or encryption is
		/// applied; a failure goes to the console and on to the caller.
		/// </summary>
		public void Write(object ElnoRex, Type Schema)
		{
			// The StreamWriter below overwrites any existing file at Pfad.
			XmlSerializer serializer = new XmlSerializer(Schema);
			try
			{
				// The writer is closed also when Serialize throws.
				using (TextWriter writer = new StreamWriter(Pfad))
				{
					serializer.Serialize(writer, ElnoRex);
					writer.Close();
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Serialization Exception: {0}", e.Message);
				Console.WriteLine("Serialization InnerException: {0}", e.InnerException);
				throw;
			}
		}

		public static string RemoveInvalidXMLChars(string text)
		{
			// Null or empty input yields an empty string.
			if (string.IsNullOrEmpty(text)) return "";
			return _invalidXMLChars.Replace(text, "");
		}
	}
}
