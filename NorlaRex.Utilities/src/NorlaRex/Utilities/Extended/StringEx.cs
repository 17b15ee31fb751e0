using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace NorlaRex.Utilities.Extended
{
    /// <summary>
    /// String helpers of the Basic kind (Left, Right, ReDim Preserve...) used as extensions or static calls.
    /// </summary>
    public static class StringEx
    {
        /// <summary>
        /// The first count characters; a shorter string is returned whole.
        /// </summary>
        public static string Left(this string source, int count)
        {
            return source == null || source.Length <= count ? source : source.Substring(0, count);
        }

        /// <summary>
        /// The last count characters; a shorter string is returned whole.
        /// </summary>
        public static string Right(this string source, int count)
        {
            return source == null || source.Length <= count ? source : source.Substring(source.Length - count);
        }

        /// <summary>
        /// Each character as two hexadecimal digits.
        /// </summary>
        public static string StringToHex(string source)
        {
            return string.Concat(source.Select(c => ((int)c).ToString("X2")));
        }

        /// <summary>
        /// The text of a value; null and DBNull give "".
        /// </summary>
        public static string o(this object value)
        {
            return value == null || value == DBNull.Value ? string.Empty : value.ToString();
        }

        /// <summary>
        /// With withEnd, the path ends with one separator; without it, a trailing separator is removed.
        /// </summary>
        public static string Check_End_Directory(this string directory, bool withEnd = true)
        {
            directory = directory.TrimEnd('\\', '/');
            return withEnd ? directory + Path.DirectorySeparatorChar : directory;
        }

        public static bool isInteger(this string source)
        {
            int value;
            return int.TryParse(source, out value);
        }

        /// <summary>
        /// The last folder name of a path.
        /// </summary>
        public static string GetChildDirectory(this string directory)
        {
            return Path.GetFileName(directory.Check_End_Directory(false));
        }

        public static bool IsMail(this string source)
        {
            return Regex.IsMatch(source, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        public static List<string> SplitMulti(this string source, string separator)
        {
            return source.SplitMultiToTable(separator).ToList();
        }

        public static string[] SplitMultiToTable(this string source, string separator)
        {
            return source.Split(new[] { separator }, StringSplitOptions.None);
        }

        public static string[] ReDimPreserve(string[] source, int length)
        {
            Array.Resize(ref source, length);
            return source;
        }

        public static string ToBase64(this string source)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(source));
        }

        public static string FromBase64(string source)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(source));
        }

        public static bool IsDate(this string source)
        {
            DateTime value;
            return DateTime.TryParse(source, out value);
        }
    }
}
