/*
 * Stores one lens's parameter text under the given lens name, writes the settings, then prints
 * each retrieved setting as key = value and each stored lens entry.
 */
using System;
using System.Collections.Generic;

namespace Prefs.Example
{
    public class Program
    {
        // Usage: Example <lens name> <parameter text>
        public static int Main(string[] args)
        {
            // Any argument count other than two prints the usage line and exits with 2.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Example <lens name> <parameter text>");
                return 2;
            }

            Settings.StoreLensParms(args[0], args[1]);
            Settings.WriteSettings();

            foreach (KeyValuePair<string, string> setting in Settings.RetrieveSettings())
                Console.WriteLine(setting.Key + " = " + setting.Value);
            foreach (string entry in Settings.RetrieveDistanceStopsCollection())
                Console.WriteLine("lens: " + entry);
            return 0;
        }
    }
}
