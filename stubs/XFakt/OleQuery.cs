// Stand-in for the Selectline COM server XFakt: an SQL query on the client's database.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace XFakt
{
    /// <summary>
    /// SQL-Abfrage. OpenSql übersetzt den T-SQL-Text nach SQLite und liest alle Zeilen, der
    /// Cursor steht dann auf der ersten Zeile.
    /// </summary>
    public class OleQuery
    {
        private readonly Datenbank db;
        private string sqlText;
        private string[] spalten = new string[0];
        private List<object[]> zeilen = new List<object[]>();
        private int position;

        internal OleQuery(Datenbank db, string sqlText)
        {
            this.db = db;
            this.sqlText = sqlText ?? "";
        }

        public void SetSqlText(string sqlText)
        {
            CloseSql();
            this.sqlText = sqlText ?? "";
        }

        public void OpenSql()
        {
            CloseSql();
            if (sqlText.Trim() == "") throw db.Fehler("Kein SQL-Text gesetzt");
            zeilen = db.Abfrage(db.Uebersetze(sqlText), out spalten);
        }

        /// <summary> Führt eine Anweisung ohne Ergebnis aus (insert, update, delete) </summary>
        public void ExecuteSql()
        {
            if (sqlText.Trim() == "") throw db.Fehler("Kein SQL-Text gesetzt");
            db.Ausfuehren(db.Uebersetze(sqlText));
            if (Regex.IsMatch(sqlText, @"^\s*(create|alter|drop)\b", RegexOptions.IgnoreCase)) db.SchemaVergessen();
        }

        public void CloseSql()
        {
            spalten = new string[0];
            zeilen = new List<object[]>();
            position = 0;
        }

        public void First() => position = 0;

        public void Next()
        {
            if (position < zeilen.Count) position++;
        }

        /// <summary> true hinter der letzten Zeile (und bei geschlossener oder leerer Abfrage) </summary>
        public object EoF() => position >= zeilen.Count;

        public object RecordCount() => zeilen.Count;

        /// <summary> Feld der aktuellen Zeile, DBNull.Value für NULL und hinter der letzten Zeile; unbekannte Felder werfen </summary>
        public object GetField(string feld)
        {
            int i = Array.FindIndex(spalten, s => string.Equals(s, feld, StringComparison.OrdinalIgnoreCase));
            if (i < 0) throw db.Fehler("Feld '{0}' ist in der Abfrage nicht vorhanden", feld);
            return position < zeilen.Count ? zeilen[position][i] : DBNull.Value;
        }
    }
}
