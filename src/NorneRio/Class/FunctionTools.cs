using System;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace NorneRio.Class
{
    public class FunctionTools
    {
        public static bool IsNumeric(string value)
        {
            return Regex.IsMatch(value, @"^[+-]?\d*[.]?\d*$");
        }

        public static string random()
        {
            String tm = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            int r = new Random().Next(100000, 999999);
            String str = r.ToString();

            return tm + str;
        }
    }
}
