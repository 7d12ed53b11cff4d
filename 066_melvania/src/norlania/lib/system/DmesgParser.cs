/*
 * Runs dmesg and pulls out the whole kernel-log lines that mention the mmc1 device or an SD card
 * initialisation timeout. SDInfo fetches the raw output once through Query, then hands that same
 * text to Parse for each pattern and joins the two results.
 */
using System;
using System.Linq;

namespace norlania.lib.system {
    public class DmesgParser {
        // result of dmesg
        private static string Query(string q) {
            string res = string.Empty;
            // StartCommand fills res through the ref argument, and res starts empty, so a run that
            // writes nothing gives back an empty string.
            norlania.lib.system.RunApplication.StartCommand("dmesg", q, ref res);
            return res;
        }
        
        // find what string into a q string
        private static string Parse(string q, string what) {
            string res = "";

            int start = 0;
            while (true) {
                int i=q.IndexOf(what, start);
                if (i<0)
                    break;
                // Each hit is widened to its whole line, trailing newline included, and the search
                // then resumes after that line, so several hits on one line give one copy; e.g.
                // "a\nx mmc1: y\nb" searched for "mmc1:" gives "x mmc1: y\n".
                int ibeg = q.LastIndexOf("\n", i);
                if (ibeg < 0)
                    ibeg = 0;
                else
                    ibeg++;
                int iend = q.IndexOf("\n", i);
                if (iend < 0)
                    iend = q.Length;
                else
                    iend++;
                string curs = q.Substring(ibeg, iend - ibeg);
                res += curs;
                start = iend;
            }

            Console.WriteLine(res);
            return res;
        }

        // get sd card error, if any
        public static string SDInfo() {
            string qres = Query("-c");
            string r = Parse(qres, "mmc1:"); // all messages from mmc1:x
            // A line that matches both patterns appears twice in the returned text, once from each
            // Parse call.
            string rr = Parse(qres, "error -110 whilst initialising SD card");

            return r + rr;
        }
    }
}
