// Stand-in for the Selectline COM server XFakt: document types (BELARTEN) as returned by AppClass.GetBelegTypen.
using System.Collections.Generic;

namespace XFakt
{
    /// <summary> Liste der Belegtypen, Index ab 0 </summary>
    public class BelegTypen
    {
        private readonly List<BelegTyp> liste;

        internal BelegTypen(List<BelegTyp> liste) => this.liste = liste;

        public int Count => liste.Count;

        public BelegTyp get_BelegTyp(int index) => liste[index];
    }

    /// <summary> Ein Belegtyp (Zeile aus BELARTEN) </summary>
    public interface BelegTyp
    {
        /// <summary> Blobkey der Adressen (BELARTEN.AdressBlobKey), z.B. KU </summary>
        string AdressBK { get; }
        /// <summary> Auswertungskennzeichen (BELARTEN.BelegAuswer) </summary>
        string AuswertKennzeichen { get; }
        /// <summary> Kürzel des Belegtyps, z.B. R </summary>
        string BelegTyp { get; }
        /// <summary> Bezeichnung, z.B. Rechnung </summary>
        string Beschreibung { get; }
        /// <summary> Einnahmen/Ausgaben-Faktor (BELARTEN.EA), 1 Verkauf, -1 Einkauf </summary>
        int EAFaktor { get; }
        /// <summary> Umsatzkennzeichen (BELARTEN.Umsatz), 1 Umsatz, -1 Minderung, 0 keiner </summary>
        int UmsatzKennzeichen { get; }
    }

    internal sealed class BelegTypDaten : BelegTyp
    {
        public string AdressBK { get; set; }
        public string AuswertKennzeichen { get; set; }
        public string BelegTyp { get; set; }
        public string Beschreibung { get; set; }
        public int EAFaktor { get; set; }
        public int UmsatzKennzeichen { get; set; }
    }
}
