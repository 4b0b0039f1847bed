/*
 * Holds one record of three strings, Typ, Kennung and Nummer, plus an untyped Wert. The property
 * setters trim their input, while the four-argument constructor stores values unchanged. Lese and
 * Schreibe read and write the same field as Wert.
 */
using System;

namespace WelviTix.Daten
{
    public class Eigenschaft
    {
        private string strTyp;
        private string strKennung;
        private string strNummer;
        private object varWert;

        public Eigenschaft() { }

        public Eigenschaft(string strTyp,
                           string strKennung,
                           string strNummer,
                           object varWert)
        {
            this.strTyp = strTyp;
            this.strKennung = strKennung;
            this.strNummer = strNummer;
            this.varWert = varWert;
        }

        #region Attribute

        public string Typ
        { 
            get
            {
                return strTyp;
            }
            set
            {
                // Trim throws NullReferenceException on null; the same holds for Kennung and
                // Nummer, and the constructor skips this step.
                strTyp = value.Trim();
            }
        }

        public string Kennung
        {
            get
            {
                return strKennung;
            }
            set
            {
                strKennung = value.Trim();
            }
        }

        public string Nummer
        {
            get
            {
                return strNummer;
            }
            set
            {
                strNummer = value.Trim();
            }
        }

        public object Wert
        {
            get
            {
                return varWert;
            }
            set
            {
                varWert = value;
            }
        }
        #endregion

        #region Methoden

        public object Lese()
        {
            return varWert;
        }

        /// <summary>
        /// Same effect as the Wert setter, with no type check.
        /// </summary>
        public void Schreibe(object Wert)
        {
            varWert = Wert;
        }
        #endregion
    }
}
