/*
 * Models one business document as header values plus child collections: an ordered list of
 * positions and keyed lists of addresses, shipping entries, payments and free data, each keyed by
 * a type string. A caller creates children through the Add methods, which register the new object
 * and hand it back for filling, and reads them again through the Get methods. String header
 * setters trim their input, so passing null throws NullReferenceException. The collections are
 * created once in the constructor and never replaced, so references returned by Positionen or the
 * Add methods stay valid for the life of the document.
 */
using System;
using System.Collections;

namespace WelviTix.Daten
{
    /// <summary>
    /// Zusammenfassung für Beleg.
    /// </summary>
    public class Beleg : Daten
    {
        #region Private Variable
        private DateTime dtDatum;
        private string strId;
        private string strUnserZeichen;
        private string strIhrZeichen;
        private string strIhrAuftrag;
        private string strIhrAuftragVom;
        private string strPreisgruppe;
        private string strPreistyp;
        private string strRabatt;
        private string strWaehrung;
        private string strVertreter;
        private string strSachbearbeiter;
        private string strSprache;
        private string strKopftext;
        private string strFusstext;
        private string strRabattgruppe;
        private double dblBelegrabatt;

        /// <summary>
        /// Positions keep their insertion order; the other four collections are SortedList
        /// instances ordered by their type key, which decides what GetZahlung returns.
        /// </summary>
        private ArrayList arrPosition;
        private SortedList arrVersand;
        private SortedList arrAdresse;
        private SortedList arrZahlung;
        private SortedList arrDaten;
        #endregion



        public Beleg()
        {
            this.arrPosition = new ArrayList();
            this.arrAdresse = new SortedList();
            this.arrVersand = new SortedList();
            this.arrZahlung = new SortedList();
            this.arrDaten = new SortedList();
        }
        #region Eigenschaften
        public DateTime Datum
        {
            set { this.dtDatum = value; }
            get { return this.dtDatum; }
        }

        public string Id
        {
            // Trimming means " 4711 " is stored as "4711"; every string setter of this class trims
            // the same way.
            set { this.strId = value.Trim(); }
            get { return this.strId; }
        }

        public string UnserZeichen
        {
            set { this.strUnserZeichen = value.Trim(); }
            get { return this.strUnserZeichen; }
        }
        
        public string IhrZeichen
        {
            set { this.strIhrZeichen = value.Trim(); }
            get { return this.strIhrZeichen; }
        }
        
        public string IhrAuftrag
        {
            set { this.strIhrAuftrag = value.Trim(); }
            get { return this.strIhrAuftrag; }
        }
        
        public string IhrAuftragVom
        {
            set { this.strIhrAuftragVom = value.Trim(); }
            get { return this.strIhrAuftragVom; }
        }
        
        public string Preisgruppe
        {
            set { this.strPreisgruppe = value.Trim(); }
            get { return this.strPreisgruppe; }
        }

        public string Preistyp
        {
            set { this.strPreistyp = value.Trim(); }
            get { return this.strPreistyp; }
        }
        
        public string Rabatt
        {
            set { this.strRabatt = value.Trim(); }
            get { return this.strRabatt; }
        }
        
        public string Waehrung
        {
            set { this.strWaehrung = value.Trim(); }
            get { return this.strWaehrung; }
        }

        public string Vertreter
        {
            set { this.strVertreter = value.Trim(); }
            get { return this.strVertreter; }
        }
        
        public string Sachbearbeiter
        {
            set { this.strSachbearbeiter = value.Trim(); }
            get { return this.strSachbearbeiter; }
        }
        
        public string Sprache
        {
            set { this.strSprache = value.Trim(); }
            get { return this.strSprache; }
        }
        
        public string Kopftext
        {
            set { this.strKopftext = value.Trim(); }
            get { return this.strKopftext; }
        }

        public string Fusstext
        {
            set { this.strFusstext = value.Trim(); }
            get { return this.strFusstext; }
        }

        /// <summary>
        /// Hands out the live list rather than a copy, so callers can change or remove positions
        /// directly; AddPosition is the usual way to create them.
        /// </summary>
        public ArrayList Positionen
        {
            get { return arrPosition; }
        }

        public string Rabattgruppe
        {
            set { strRabattgruppe = value.Trim(); }
            get { return strRabattgruppe; }
        }

        public double Belegrabatt
        {
            set { dblBelegrabatt = value; }
            get { return dblBelegrabatt; }
        }

        #endregion

        #region Hinzufügen

        /// <summary>
        /// Appends a new empty Position at the end and returns it for filling; the list has no key,
        /// so any number of positions is allowed.
        /// </summary>
        public Position AddPosition()
        {
            Position p = new Position();
            this.arrPosition.Add(p);
            return p;
        }

        /// <summary>
        /// The type string is both stored on the address and used as its key; a second address with
        /// an existing type makes SortedList.Add throw ArgumentException, and a null type throws
        /// ArgumentNullException, so each type appears at most once.
        /// </summary>
        public Adresse AddAdresse(string strTyp)
        {
            Adresse a = new Adresse();
            a.Typ = strTyp;
            this.arrAdresse.Add(strTyp, a);
            return a;
        }

        /// <summary>
        /// Same keyed pattern as AddAdresse, for payments: at most one entry per type.
        /// </summary>
        public Zahlung AddZahlung(string strTyp)
        {
            Zahlung z = new Zahlung();
            z.Typ = strTyp;
            this.arrZahlung.Add(strTyp, z);
            return z;
        }

        public Versand AddVersand(string strTyp)
        {
            Versand v = new Versand();
            v.Typ = strTyp;
            this.arrVersand.Add(strTyp, v);
            return v;
        }

        /// <summary>
        /// Creates a plain Daten entry under its type; the Amazon converter uses this for the
        /// "Frei" block of extra fields.
        /// </summary>
        public Daten AddDaten(string strTyp)
        {
            Daten d = new Daten();
            d.Typ = strTyp;
            this.arrDaten.Add(strTyp, d);
            return d;
        }
        #endregion

        #region Abrufen

        /// <summary>
        /// Liefert eine Zahlugsart, die nur einmal im Beleg vorhanden sein darf.
        /// </summary>
        public Zahlung GetZahlung() 
        {
            // Index 0 of a SortedList is the entry with the lowest key, so with several payment
            // types this returns whichever type string sorts first; an empty collection gives
            // null.
            if (this.arrZahlung.Count > 0) {
                return (Zahlung) this.arrZahlung.GetByIndex(0);
            } else {
                return null;
            }
        }

        /// <summary>
        /// Liefert eine Adresse mit bestimmtem Typ, die nur einmal im Beleg vorhanden sein darf.
        /// </summary>
        public Adresse GetAdresse(string strTyp)
        {
            // An unknown type yields null, so callers must check the result before filling or
            // reading it.
            if (this.arrAdresse.ContainsKey(strTyp)) {
                return (Adresse) this.arrAdresse[strTyp];
            } else {
                return null;
            }
        }

        /// <summary>
        /// Liefert Daten mit bestimmtem Typ, die nur einmal im Beleg vorhanden sein dürfen.
        /// </summary>
        public Daten GetDaten(string strTyp)
        {
            if (this.arrDaten.ContainsKey(strTyp)) {
                return (Daten) this.arrDaten[strTyp];
            } else {
                return null;
            }
        }

        #endregion

    }
}
