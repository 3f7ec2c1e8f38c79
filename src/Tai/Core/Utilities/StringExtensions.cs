using System;
using System.Globalization;

namespace Tai.Core.Utilities
{
    public static class StringExtensions
    {
        public static bool HasValue(this string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Joins a date written as dd/MM/yyyy in the current culture with a time HH:mm or HH:mm:ss.
        /// Null when the two do not make a date.
        /// </summary>
        public static DateTime? ToDate(this string date, string time)
        {
            DateTime value;
            if (DateTime.TryParseExact(date + " " + time, new[] { "dd/MM/yyyy HH:mm", "dd/MM/yyyy HH:mm:ss" }, CultureInfo.CurrentCulture, DateTimeStyles.None, out value))
            {
                return value;
            }
            return null;
        }
    }
}
