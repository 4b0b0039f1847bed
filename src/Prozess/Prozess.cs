using System;

namespace WelviTix.Prozess
{
    /// <summary>
    /// What every process shares: its data filter, test mode, error state and the time of the
    /// last transfer.
    /// </summary>
    public class Prozess
    {
        private string strWhere = "";
        private DateTime dtLetzteUebertragung = DateTime.MinValue;

        /// <summary> Additional data filter of the next query. </summary>
        public string Where
        {
            get { return this.strWhere; }
            set { this.strWhere = value ?? ""; }
        }

        /// <summary> Only run and log the queries. </summary>
        public bool Test { get; set; }

        /// <summary> Set when a query or a step failed. </summary>
        public bool Fehler { get; set; }

        public DateTime LetzteUebertragung
        {
            get { return this.dtLetzteUebertragung; }
            set { this.dtLetzteUebertragung = value; }
        }

        /// <summary>
        /// Turns a net value ("N") into the gross value and a gross value ("B") into the net
        /// value at the given tax rate in percent.
        /// </summary>
        public double NettoBrutto(object wert, string preistyp, double steuer)
        {
            double dblWert = Convert.ToDouble(wert);
            if (preistyp == "N")
                return dblWert * (1.0 + steuer / 100.0);
            if (preistyp == "B")
                return dblWert / (1.0 + steuer / 100.0);
            return dblWert;
        }
    }
}
