// Stand-in for the Selectline COM server XFakt: stock per warehouse (LAGER, LAGERBESTAND).
namespace XFakt
{
    /// <summary> Lagerbestände aus LAGERBESTAND, Sperrlager sind in LAGER markiert </summary>
    public class Lager
    {
        private readonly Datenbank db;

        internal Lager(Datenbank db) => this.db = db;

        /// <summary>
        /// Bestand über alle Lager. Mit mitSperrlager zählen auch gesperrte Lager. Chargen
        /// werden nicht geführt, charge wird ignoriert.
        /// </summary>
        public double GesamtBestand(string artikelnummer, string charge, bool mitSperrlager)
        {
            return Datenbank.D(db.Wert("select sum(b.Bestand) from LAGERBESTAND b left join LAGER l on l.Lager = b.Lager where b.Artikelnummer = @p0 and (@p1 = 1 or ifnull(l.Sperrlager, 0) = 0)",
                artikelnummer, mitSperrlager));
        }

        /// <summary> Bestand in einem Lager. Chargen werden nicht geführt, charge wird ignoriert. </summary>
        public double Lagerbestand(string artikelnummer, string lager, string charge)
        {
            return Datenbank.D(db.Wert("select sum(Bestand) from LAGERBESTAND where Artikelnummer = @p0 and Lager = @p1",
                artikelnummer, lager));
        }
    }
}
