/*
 * Numeric, string and reflection helpers: tolerance comparisons, number and time formatting in the
 * invariant culture, and a method lookup that accepts open generic types.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Monosyne;
using Monosyne.Ext;

namespace SYDENOR.Common.Utils
{
    public static class TypeExtensions
    {
        public static bool IsInsignificant(this double value, double tolerance = Constants.Tolerance)
        {
            // The comparison is strict, so a value whose magnitude equals tolerance counts as
            // significant.
            return Math.Abs(value) < tolerance;
        }

        public static bool IsInsignificant(this float value, float tolerance = Constants.ToleranceF)
        {
            return Math.Abs(value) < tolerance;
        }

        public static bool IsSignificantAndMore(this double value, double than = 0, double tolerance = Constants.Tolerance)
        {
            // A value within tolerance of zero is rejected even if it exceeds than, such as a tiny
            // positive number with than = 0.
            return !IsInsignificant(value, tolerance) && value > than;
        }

        public static bool IsSignificantAndLess(this double value, double than = 0, double tolerance = Constants.Tolerance)
        {
            return !IsInsignificant(value, tolerance) && value < than;
        }

        public static bool EqualIgnoringCase(this string s1, string s2)
        {
            return s1.Equals(s2, StringComparison.OrdinalIgnoreCase);
        }

        public static MethodInfo GetRuntimeMethodExt(this Type type, string name, params Type[] types)
        {
            // Matches the name and the parameter count; then each parameter must either equal the
            // given type or be a constructed generic of a given open definition, so typeof(List<>)
            // matches a List<int> parameter. Returns the first match, or null if there is none.
            return (from m in type.GetRuntimeMethods() where m.Name.Equals(name) select new { m, parameterTypes = m.GetParameters().Select(p => p.ParameterType).ToArray() } into candidate where candidate.parameterTypes.Length == types.Length select new { candidate, pairs = candidate.parameterTypes.Zip(types, (actual, expected) => new { actual, expected }) } into matched where matched.pairs.All(pair => pair.actual == pair.expected || (pair.actual.GetTypeInfo().IsGenericType && pair.expected.GetTypeInfo().IsGenericTypeDefinition && pair.actual.GetGenericTypeDefinition() == pair.expected)) select matched.candidate.m).FirstOrDefault();
        }

        /// <summary>
        /// Inserts a space before every uppercase letter except at the start: "HelloWorld" gives
        /// "Hello World" and "ABC" gives "A B C".
        /// </summary>
        public static string SplitCamelCase(this string s)
        {
            // See: http://stackoverflow.com/questions/773303/splitting-camelcase

            return Regex.Replace(s, "(?<!^)(?=[A-Z])", " ");
        }

        public static string ToVerticalString(this string s)
        {
            var result = string.Empty;

            // "abc" becomes a, newline, b, newline, c; an empty string stays empty.
            for (var i = 0; i < s.Length; i++)
            {
                result += s[i];
                if (i < s.Length - 1)
                    result += "\n";
            }

            return result;
        }

        public static Vector2D GetMiddle(this Size size)
        {
            // Halves round up, so a 5 by 4 size gives (3, 2).
            return new Vector2D((float)Math.Ceiling(size.Width * 0.5f),
                (float)Math.Ceiling(size.Height * 0.5f));
        }

        public static String ToTimeString(this long value)
        {
            return ToTimeString((double) value);
        }

        public static String ToTimeString(this double value)
        {
            var timespan = TimeSpan.FromMilliseconds(value);
            // hh is only the hours component, so whole days are dropped: 25 hours gives
            // "01:00:00".
            return timespan.ToString(@"hh\:mm\:ss");
        }

        public static String ToTimeShortString(this int value)
        {
            var timespan = TimeSpan.FromSeconds(value);
            // Hours are dropped the same way: 3600 seconds gives "00:00" and 125 gives "02:05".
            return timespan.ToString(@"mm\:ss");
        }

        public static string ToTrimmedString(this string value, int maxLength)
        {
            var result = value;
            var ellipsis = "...";

            if (result.Length > maxLength)
            {
                // Needs a maxLength of at least 3; "abcdefgh" with 6 gives "abc...", and the Trim
                // can make the result shorter than maxLength.
                result = result.Substring(0, maxLength - ellipsis.Length).Trim();
                result += ellipsis;
            }

            return result;
        }

        public static bool HasFractionalPart(this double value)
        {
            // Measured from the floor, so negatives work too: -1.5 minus -2 leaves 0.5.
            return Math.Abs(value - Math.Floor(value)) > Constants.Tolerance;
        }

        public static string ToCommaSeparatedStringWithFractional(this double value, bool enforceFractional = false)
        {
            var str = value.ToString("N2", CultureInfo.InvariantCulture);
            if (enforceFractional || value.HasFractionalPart())
                return str;

            // Whole values lose their decimals: 1000 formats as "1,000.00", the zeros are trimmed
            // up to the dot, and the dot goes next, giving "1,000".
            return value.ToString("N2", CultureInfo.InvariantCulture).TrimEnd('0').TrimEnd('.');
        }

        public static string ToShortenedString(this int value, int digits = 4, string format = "#,0", bool hideFractional = true)
        {
            return ToShortenedString((long)value, digits, format, hideFractional);
        }

        /// <summary>
        /// Converts the string representation of the fractional double to try to be as  
        /// short as possible.
        /// </summary>
        public static string ToShortenedString(this double value, int digits = 4, string format = "#,0", bool hideFractional = true)
        {
            // The cast drops the fraction first, so 1234.9 is shortened as 1234.
            return ToShortenedString((long)value, digits, format, hideFractional);
        }

        public static string ToShortenedString(this long value, int digits = 4, string format = "#,0", bool hideFractional = true)
        {
            string suffix = "";
            double convertedValue = value;

            // Suffixes apply only at or above the thresholds, so negative values are printed
            // without one; B needs digits of at most 9 and M of at most 6.
            if (digits <= 9 && value >= Math.Pow(10, 9))
            {
                convertedValue = value * Math.Pow(10, -9);
                suffix = "B";
            }
            else if (digits <= 6 && value >= Math.Pow(10, 6))
            {
                convertedValue = value * Math.Pow(10, -6);
                suffix = "M";
            }
            else if (value >= Math.Pow(10, digits))
            {
                // With digits 4, 12345 becomes 12.345 and then 12.3 after the floor below, printed
                // as "12.3K"; 5000 stays "5,000".
                convertedValue = value * 0.001;

                // Exceptional case when a value under but close to a million becomes "1M"
                if (convertedValue + 1 > 1000 && convertedValue < 1000)
                {
                    // Only values above 999,000 and below 1,000,000 reach this, so 999,999 prints
                    // as "1M".
                    convertedValue = 1;
                    suffix = "M";
                }
                else
                    suffix = "K";
            }

            // Up to 4 decimal digits so that exceeding numbers would not bubble up:
            convertedValue = Math.Floor(Math.Round(convertedValue, 4) * 10) / 10;

            var containsFractional = convertedValue != Math.Floor(convertedValue);
            
            // A whole result gets a decimal only when hideFractional is false, so 2,000,000 gives
            // "2M" or "2.0M"; values without a suffix never get one.
            if (suffix != string.Empty)
                if (!hideFractional || containsFractional)
                    format += ".0";

            // Up to one decimal, dependant on whether containsFractional
            return convertedValue.ToString(format, CultureInfo.InvariantCulture) + suffix;
        }

        public static string ToCommaSeparatedString(this float value)
        {
            return ((double) value).ToCommaSeparatedString();
        }

        public static string ToCommaSeparatedString(this double value)
        {
            // Rounds to a whole number with grouping, so 1234.6 gives "1,235".
            return value.ToString("#,0", CultureInfo.InvariantCulture);
        }
    }
}
