/*
 * Parses loose date text into a nullable DateTime, trying a fixed list of exact invariant-culture
 * formats first and then general parsing in the current culture, and defines the event kinds that
 * AppCommon.AddEventLog stores by name.
 */
using System;
using System.Globalization;

namespace JalveTec.Common.AppCommon
{
    public static class AppUtil
    {
        private static readonly string[] DateFormats = { "yyyy-MM-dd", "yyyy-MM-dd HH:mm", "yyyy-MM-dd HH:mm:ss", "yyyyMMdd", "yyyy.MM.dd", "yyyy/MM/dd" };

        /// <summary>날짜 문자열("2024-01-31" 등)을 날짜로; 읽을 수 없으면 null.</summary>
        public static DateTime? DateStringToDate(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;
            value = value.Trim();
            // Exact formats come first, so "2024-01-31" reads the same under any server culture.
            // Text that matches none of them, such as "31/01/2024", falls through to
            // current-culture parsing, and its result depends on the server's culture.
            if (DateTime.TryParseExact(value, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)) return date;
            return DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out date) ? date : null;
        }
    }

    /// <summary>이벤트 로그(BASE_EventLog)의 종류.</summary>
    public enum ProgramEventType
    {
        MenuAccess,
        Fail,
    }
}
