// Stand-in for the Selectline COM server XFakt: record-wise access to one table.
using System;
using System.Collections.Generic;

namespace XFakt
{
    /// <summary>
    /// Tabelle mit Satzpuffer. FindKey sucht über den aktuellen Index (Standard: Primärschlüssel)
    /// und macht den gefundenen Satz bearbeitbar, Append beginnt einen neuen Satz, PutField
    /// schreibt in den Puffer und Post speichert ihn.
    /// </summary>
    public class OleTable
    {
        private static readonly Dictionary<string, string> Indizes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "ADRESS.Adresstypen", "Adresstyp" }
        };

        private readonly Datenbank db;
        private readonly TabellenInfo tabelle;
        private readonly Dictionary<string, object> puffer = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private string index;
        private long? zeile;
        private bool einfuegen;

        internal OleTable(Datenbank db, TabellenInfo tabelle)
        {
            this.db = db;
            this.tabelle = tabelle;
            index = tabelle.Schluessel;
        }

        /// <summary> Index nach Name (z.B. Adresstypen) oder nach Spaltenname wählen </summary>
        public void SetIndex(string name)
        {
            string spalte;
            if (!Indizes.TryGetValue(tabelle.Name + "." + name, out spalte)) spalte = tabelle.Spalte(name);
            if (spalte == null) throw db.Fehler("Index '{0}' ist in Tabelle {1} nicht vorhanden", name, tabelle.Name);
            index = spalte;
        }

        public object FindKey(object schluessel)
        {
            IndexPruefen();
            puffer.Clear();
            einfuegen = false;
            object id = db.Wert(string.Format("select rowid from \"{0}\" where \"{1}\" = @p0 order by rowid limit 1", tabelle.Name, index), schluessel);
            zeile = id == null ? (long?)null : Convert.ToInt64(id);
            return zeile.HasValue;
        }

        /// <summary> Größter Schlüssel im aktuellen Index, leer bei leerer Tabelle </summary>
        public object LastKey()
        {
            IndexPruefen();
            return db.Wert(string.Format("select \"{1}\" from \"{0}\" where \"{1}\" is not null order by \"{1}\" desc limit 1", tabelle.Name, index)) ?? "";
        }

        public void Append()
        {
            puffer.Clear();
            zeile = null;
            einfuegen = true;
        }

        public void PutField(string feld, object wert)
        {
            string spalte = db.SpaltePruefen(tabelle, feld);
            if (!einfuegen && !zeile.HasValue) throw db.Fehler("Kein Datensatz in Tabelle {0} zum Bearbeiten", tabelle.Name);
            puffer[spalte] = db.Speicherwert(tabelle, spalte, wert);
        }

        public void Post()
        {
            if (einfuegen)
            {
                zeile = db.Einfuegen(tabelle, puffer);
            }
            else if (zeile.HasValue)
            {
                db.Aendern(tabelle, puffer, "rowid = {0}", zeile.Value);
            }
            else
            {
                throw db.Fehler("Kein Datensatz in Tabelle {0} zum Speichern", tabelle.Name);
            }
            puffer.Clear();
            einfuegen = false;
        }

        private void IndexPruefen()
        {
            if (index == null) throw db.Fehler("Tabelle {0} hat keinen Index", tabelle.Name);
        }
    }
}
