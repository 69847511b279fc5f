/*
 * Two static helpers: a signed-integer string check, and a 20-digit token built from the local
 * time plus a random number, which the payment code sends as a ts query value.
 */
using System;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace NorneRio.Class
{
    public class FunctionTools
    {
        /// <summary>
        /// One shared Random avoids creating instances in quick succession that could start from
        /// the same seed.
        /// </summary>
        private static readonly Random rand = new Random();

        public static bool IsNumeric(string value)
        {
            // Only an optional sign followed by digits matches: "-12" is true, while "1.5" and ""
            // are false. Regex.IsMatch throws on a null value.
            return Regex.IsMatch(value, @"^[+-]?\d+$");
        }

        public static string random()
        {
            String tm = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            // The upper bound is exclusive, so r is always six digits (100000–999998). Added to
            // the 14-character timestamp, this makes a 20-character string.
            int r = rand.Next(100000, 999999);
            String str = r.ToString();

            return tm + str;
        }
    }
}
