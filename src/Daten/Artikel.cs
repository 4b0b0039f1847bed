namespace WelviTix.Daten
{
    /// <summary>
    /// Zusammenfassung für Artikel.
    /// </summary>
    public class Artikel : Daten
    {
        /// <summary>
        /// Adds nothing to Daten; an article is held entirely in the inherited data.
        /// </summary>
        public Artikel()
        {
        }
    }
}
