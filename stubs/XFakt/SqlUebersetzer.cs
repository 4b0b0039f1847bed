// Stand-in for the Selectline COM server XFakt: maps the T-SQL of the caller onto SQLite.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace XFakt
{
    /// <summary>
    /// Regeln für das T-SQL, das der Aufrufer schreibt: [Name] wird "Name", dbo. entfällt,
    /// isnull/len/substring werden ifnull/length/substr, getdate() die aktuelle Zeit als Text,
    /// "select top N" wird "limit N", und + wird ||, wenn ein Operand Text ist (Literal,
    /// Textspalte, Textfunktion, isnull mit Textargument).
    /// </summary>
    internal static class SqlUebersetzer
    {
        private static readonly Regex Token = new Regex(
            @"'(?:[^']|'')*'?|""[^""]*""?|\[[^\]]*\]?|--[^\n]*|/\*.*?(?:\*/|$)|\s+|[A-Za-z_@#][A-Za-z0-9_@#$]*|\d+(?:\.\d+)?|\|\||.",
            RegexOptions.Singleline);

        /// <summary>
        /// SQL Server's LEN does not count trailing spaces, but SQLite's length does. A renamed len
        /// can therefore give a larger number here for text that ends in blanks.
        /// </summary>
        private static readonly Dictionary<string, string> Umbenennen = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "isnull", "ifnull" }, { "len", "length" }, { "substring", "substr" }
        };

        private const string TextFunktion = "^(substr|upper|lower|ltrim|rtrim|trim|replace|left|right)$";

        /// <summary>
        /// istTextSpalte(tabelle, spalte, namen): ist die Spalte Text? tabelle ist null ohne
        /// Präfix, namen sind alle Namen im SQL (daraus die Tabellen der Abfrage).
        /// </summary>
        internal static string Uebersetze(string sql, Func<string, string, ICollection<string>, bool> istTextSpalte)
        {
            List<string> t = new List<string>();
            HashSet<string> namen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match m in Token.Matches(sql ?? ""))
            {
                t.Add(m.Value);
                if (IstName(m.Value)) namen.Add(m.Value.Trim('"'));
            }
            Func<string, string, bool> ist = (tabelle, spalte) => istTextSpalte(tabelle, spalte, namen);

            string limit = null;
            int s = Naechstes(t, -1);
            if (s >= 0 && t[s].Equals("select", StringComparison.OrdinalIgnoreCase))
            {
                int top = Naechstes(t, s);
                if (top >= 0 && t[top].Equals("distinct", StringComparison.OrdinalIgnoreCase)) top = Naechstes(t, top);
                int zahl = top >= 0 && t[top].Equals("top", StringComparison.OrdinalIgnoreCase) ? Naechstes(t, top) : -1;
                if (zahl >= 0 && Regex.IsMatch(t[zahl], @"^\d+$"))
                {
                    limit = t[zahl];
                    Leeren(t, top, zahl);
                }
            }

            for (int i = 0; i < t.Count; i++)
            {
                string w = t[i];
                int n = Naechstes(t, i);
                if (w.StartsWith("["))
                    t[i] = "\"" + w.Trim('[', ']') + "\"";
                else if (w.Equals("dbo", StringComparison.OrdinalIgnoreCase) && n >= 0 && t[n] == ".")
                    Leeren(t, i, n);
                else if (n < 0 || t[n] != "(" || !IstName(w))
                    continue;
                else if (Umbenennen.ContainsKey(w))
                    t[i] = Umbenennen[w];
                else if (w.Equals("getdate", StringComparison.OrdinalIgnoreCase) && Naechstes(t, n) >= 0 && t[Naechstes(t, n)] == ")")
                {
                    Leeren(t, i + 1, Naechstes(t, n));
                    t[i] = "strftime('%Y-%m-%dT%H:%M:%S','now','localtime')";
                }
            }

            for (int i = 0; i < t.Count; i++)
            {
                int p = Vorheriges(t, i);
                int n = Naechstes(t, i);
                // This differs from SQL Server, which adds numerically when one side is a number,
                // so '5' + 1 gives 6 there. Here a text operand turns + into ||, which joins the
                // two sides as text and gives '51'.
                if (t[i] == "+" && p >= 0 && n >= 0 && (LinksText(t, p, ist) || RechtsText(t, n, ist))) t[i] = "||";
            }

            string ergebnis = string.Concat(t).Trim().TrimEnd(';', ' ', '\t', '\r', '\n');
            return limit == null ? ergebnis : ergebnis + " limit " + limit;
        }

        #region Operanden von +
        private static bool LinksText(List<string> t, int p, Func<string, string, bool> ist)
        {
            string w = t[p];
            if (w.StartsWith("'")) return true;
            if (w == ")")
            {
                int o = Oeffnend(t, p);
                return Klammer(t, Vorheriges(t, o), o, p, ist);
            }
            if (!IstName(w)) return false;
            int punkt = Vorheriges(t, p);
            bool mitTabelle = punkt > 0 && t[punkt] == "." && Vorheriges(t, punkt) >= 0;
            return ist(mitTabelle ? t[Vorheriges(t, punkt)].Trim('"') : null, w.Trim('"'));
        }

        private static bool RechtsText(List<string> t, int n, Func<string, string, bool> ist)
        {
            string w = t[n];
            if (w.StartsWith("'")) return true;
            if (w == "(") return Klammer(t, -1, n, Schliessend(t, n), ist);
            if (!IstName(w)) return false;
            int k = Naechstes(t, n);
            if (k >= 0 && t[k] == "(") return Klammer(t, n, k, Schliessend(t, k), ist);
            if (k >= 0 && t[k] == "." && Naechstes(t, k) >= 0) return ist(w.Trim('"'), t[Naechstes(t, k)].Trim('"'));
            return ist(null, w.Trim('"'));
        }

        /// <summary> Klammer mit Funktion f davor (oder ohne): Text, wenn Textfunktion oder ein Argument Text ist </summary>
        private static bool Klammer(List<string> t, int f, int o, int c, Func<string, string, bool> ist)
        {
            string funktion = f >= 0 && IstName(t[f]) ? t[f] : "";
            if (Regex.IsMatch(funktion, TextFunktion, RegexOptions.IgnoreCase)) return true;
            if (funktion != "" && !Regex.IsMatch(funktion, "^(ifnull|isnull|coalesce)$", RegexOptions.IgnoreCase)) return false;
            int tiefe = 0;
            for (int j = o + 1; j < c; j++)
            {
                string w = t[j];
                int k = Naechstes(t, j);
                int v = Vorheriges(t, j);
                if (w == "(") tiefe++;
                else if (w == ")") tiefe--;
                else if (tiefe > 0) continue;
                else if (w.StartsWith("'") || w == "||") return true;
                else if (!IstName(w) || (k >= 0 && t[k] == "(") || (v >= 0 && t[v] == ".")) continue;
                else if (k >= 0 && t[k] == "." && Naechstes(t, k) >= 0 ? ist(w.Trim('"'), t[Naechstes(t, k)].Trim('"')) : ist(null, w.Trim('"'))) return true;
            }
            return false;
        }
        #endregion

        #region Hilfen
        private static bool IstName(string w)
        {
            return w.Length > 0 && (char.IsLetter(w[0]) || w[0] == '_' || w[0] == '"');
        }

        private static bool Leer(string w)
        {
            return w.Length == 0 || char.IsWhiteSpace(w[0]) || w.StartsWith("--") || w.StartsWith("/*");
        }

        private static int Naechstes(List<string> t, int i)
        {
            for (int j = i + 1; j < t.Count; j++) if (!Leer(t[j])) return j;
            return -1;
        }

        private static int Vorheriges(List<string> t, int i)
        {
            for (int j = i - 1; j >= 0; j--) if (!Leer(t[j])) return j;
            return -1;
        }

        private static int Schliessend(List<string> t, int o)
        {
            for (int j = o, tiefe = 0; j < t.Count; j++)
            {
                if (t[j] == "(") tiefe++;
                if (t[j] == ")" && --tiefe == 0) return j;
            }
            return t.Count - 1;
        }

        private static int Oeffnend(List<string> t, int c)
        {
            for (int j = c, tiefe = 0; j >= 0; j--)
            {
                if (t[j] == ")") tiefe++;
                if (t[j] == "(" && --tiefe == 0) return j;
            }
            return 0;
        }

        private static void Leeren(List<string> t, int von, int bis)
        {
            for (int j = von; j <= bis; j++) t[j] = "";
        }
        #endregion
    }
}
