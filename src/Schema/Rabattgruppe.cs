/*
 * Plain property classes that describe a discount group, with no behavior of their own. A
 * Rabattgruppe holds one Bedingung and an array of RabattgruppeRabattstufe levels, and each level
 * holds an array of Rabatt entries with quantity and value. Two enums give the kind of condition
 * and the kind of discount.
 */
namespace WelviTix.Schema
{
    /// <summary> A discount group with its condition and discount levels. </summary>
    public class Rabattgruppe
    {
        public string Nummer { get; set; }
        /// <summary> 1 on the first row of a group. </summary>
        public int First { get; set; }
        public string Prioritaet { get; set; }
        public string Preisgruppe { get; set; }
        public RabattgruppeBedingung Bedingung { get; set; }
        public RabattgruppeRabattstufe[] Rabattstufe { get; set; }
    }

    public class RabattgruppeBedingung
    {
        public RabattgruppeBedingungTyp Typ { get; set; }
        public string Wert { get; set; }
    }

    public enum RabattgruppeBedingungTyp
    {
        Artikel,
        Artikelgruppe,
        Sonstige,
        Beleg
    }

    public class RabattgruppeRabattstufe
    {
        /// <summary>
        /// A level's Prioritaet is an int, while the group's Prioritaet is kept as a string.
        /// </summary>
        public int Prioritaet { get; set; }
        public Rabatt[] Rabatt { get; set; }
    }

    public class Rabatt
    {
        public string Nummer { get; set; }
        public RabattTyp Typ { get; set; }
        public double Menge { get; set; }
        public double Wert { get; set; }
    }

    public enum RabattTyp
    {
        Rel,
        Abs
    }
}
