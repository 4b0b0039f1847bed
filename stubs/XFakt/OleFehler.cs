// Stand-in for the Selectline COM server XFakt: the last error, as returned by AppClass.LetzterFehler.
namespace XFakt
{
    /// <summary> Letzter Fehler des COM-Servers </summary>
    public class OleFehler
    {
        internal OleFehler(string meldung)
        {
            Meldung = meldung ?? "";
        }

        /// <summary> Fehlermeldung, leer wenn noch kein Fehler auftrat </summary>
        public string Meldung { get; private set; }
    }
}
