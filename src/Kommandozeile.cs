using System;
using System.Collections.Generic;

namespace WelviTix
{
    /// <summary>
    /// The command line in the form "-name value" and "-switch".
    /// </summary>
    public static class Kommandozeile
    {
        private static Dictionary<string, object> arrArgumente;

        /// <summary> Reads the given arguments instead of those of the running program. </summary>
        public static void Setze(string[] args)
        {
            arrArgumente = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("-"))
                    continue;
                // A switch followed by another switch or nothing is given without value.
                if (i + 1 < args.Length && !args[i + 1].StartsWith("-"))
                    arrArgumente[args[i].Substring(1)] = args[++i];
                else
                    arrArgumente[args[i].Substring(1)] = true;
            }
        }

        /// <summary>
        /// The value given on the command line, true for a switch given without value, else the
        /// default.
        /// </summary>
        public static object getArg(string strName, object varStandard)
        {
            if (arrArgumente == null)
            {
                string[] args = Environment.GetCommandLineArgs();
                Setze(args.Length > 0 ? new List<string>(args).GetRange(1, args.Length - 1).ToArray() : args);
            }
            object varWert;
            return arrArgumente.TryGetValue(strName, out varWert) ? varWert : varStandard;
        }
    }
}
