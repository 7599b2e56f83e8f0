/*
 * String helpers for parsing configuration text: a TimeSpan parser, an unescaper for \xHH
 * sequences, and two parsers that expand comma-separated number lists and ranges into lists of
 * ints. All of them return null for null input, and the unescaper also returns null for a
 * malformed escape.
 */
namespace SOLNOTEC.Support
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    public static class SOLNOTECString
    {
        /// <summary>
        /// Parses a TimeSpan in invariant culture; "07:30" gives 7 h 30 min.
        /// Blank or unparsable input gives null.
        /// </summary>
        public static TimeSpan? toTimeSpan(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) { return null; }
            return TimeSpan.TryParse(input.Trim(), CultureInfo.InvariantCulture, out TimeSpan time) ? time : null;
        }
        /// <summary>
        /// Replaces each \x followed by two hex digits with that character code, so A\x41 becomes
        /// AA. A backslash not followed by x is kept as is, and \x4 at the end returns null.
        /// </summary>
        public static string toString(string input)
        {
            if (input == null) { return null; }
            StringBuilder sb = new StringBuilder(input.Length);
            for (int i = 0; i < input.Length; i++)
            {
                if (input[i] == '\\' && i + 1 < input.Length && input[i + 1] == 'x')
                {
                    if (i + 3 >= input.Length) { return null; }
                    int hi = HexDigit(input[i + 2]);
                    int lo = HexDigit(input[i + 3]);
                    if (hi < 0 || lo < 0) { return null; }
                    sb.Append((char)((hi << 4) | lo));
                    i += 3;
                }
                else
                {
                    sb.Append(input[i]);
                }
            }
            return sb.ToString();
        }
        private static int HexDigit(char c)
        {
            if (c >= '0' && c <= '9') { return c - '0'; }
            if (c >= 'a' && c <= 'f') { return c - 'a' + 10; }
            if (c >= 'A' && c <= 'F') { return c - 'A' + 10; }
            return -1;
        }
        /// <summary>
        /// Strips leading '?' and expands "1,3-5" into 1, 3, 4, 5, keeping duplicates and order.
        /// Tokens that are blank, have two hyphens or fall outside short range are skipped. "-3"
        /// splits into "" and "3" and is skipped, and a descending range such as "5-3" adds
        /// nothing.
        /// </summary>
        public static List<int> toEvents(string input)
        {
            if (input == null) { return null; }
            List<int> result = new List<int>();
            string[] tokens = input.TrimStart('?').Split(',');
            foreach (string token in tokens)
            {
                if (string.IsNullOrWhiteSpace(token)) { continue; }
                string[] parts = token.Split('-');
                if (parts.Length > 2) { continue; }
                if (!short.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out short start)) { continue; }
                short end;
                if (parts.Length == 1) { end = start; }
                else if (!short.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out end)) { continue; }
                // v is an int, so an end of short.MaxValue still lets the loop stop instead of
                // wrapping.
                for (int v = start; v <= end; v++) { result.Add(v); }
            }
            return result;
        }
        /// <summary>
        /// Uses the same syntax but clamps each range to min..max, drops repeats and stops once
        /// most values are collected. For example, "8-12,10" with min 1 and max 10 gives 8, 9, 10.
        /// </summary>
        public static List<int> toEvents(string input, int min, int max, int most = int.MaxValue)
        {
            if (input == null) { return null; }
            List<int> result = new List<int>();
            HashSet<int> seen = new HashSet<int>();
            string[] tokens = input.TrimStart('?').Split(',');
            foreach (string token in tokens)
            {
                if (string.IsNullOrWhiteSpace(token)) { continue; }
                string[] parts = token.Split('-');
                if (parts.Length > 2) { continue; }
                if (!int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int lo)) { continue; }
                int hi;
                if (parts.Length == 1) { hi = lo; }
                else if (!int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out hi)) { continue; }
                // A long counter keeps the loop from overflowing when max is int.MaxValue, where
                // an int counter would wrap after the last value and never end.
                for (long v = Math.Max(lo, min); v <= Math.Min(hi, max) && result.Count < most; v++)
                {
                    if (seen.Add((int)v)) { result.Add((int)v); }
                }
            }
            return result;
        }
    }
}
