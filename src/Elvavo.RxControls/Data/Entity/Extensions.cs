/*
 * Provides small helpers used by the entity code. String helpers tolerate null: they test for
 * empty values, take the right-hand part of a string, join non-blank tokens, detect numbers, and
 * convert values. Converter turns a value into a target type, handling Nullable, enums and string
 * parsing, and returns null instead of throwing for blank or unconvertible input. Dictionary
 * lookups return null or a default when the dictionary, the key or the entry is missing. The list
 * helpers append items to any IList and sum dynamic items as a decimal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Elvavo.RxControls.Data.Entity
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        /// <summary>값이 null이거나 비어 있으면 defaultValue, 아니면 값.</summary>
        public static string IsNullOrEmpty(this string value, string defaultValue) => string.IsNullOrEmpty(value) ? defaultValue : value;

        public static bool HasValue(this string value) => !string.IsNullOrEmpty(value);

        /// <summary>오른쪽 끝 length 글자 (문자열이 더 짧으면 전체).</summary>
        public static string Right(this string value, int length)
        {
            if (value == null) return null;
            // For example, "abcdef".Right(2) gives "ef", and a length of zero gives "". A negative
            // length makes Substring throw ArgumentOutOfRangeException, because the start index
            // then passes the end of the string.
            return value.Length <= length ? value : value.Substring(value.Length - length);
        }

        /// <summary>빈 항목을 뺀 항목들을 separator로 이은 문자열 (CSS 클래스/스타일 목록).</summary>
        public static string ItemJoin(this List<string> items, string separator)
        {
            // Whitespace-only tokens are dropped as well. For example, {"btn", "", " ", "active"}
            // joined with " " gives "btn active".
            return items == null ? "" : string.Join(separator, items.FindAll(x => !string.IsNullOrWhiteSpace(x)));
        }

        /// <summary>숫자형이거나 숫자로 읽히는 문자열이면 true (null은 false).</summary>
        public static bool IsNumber(this object value)
        {
            switch (value)
            {
                case null: return false;
                // bool and char are not listed, so they fall to the default case and count as
                // non-numbers.
                case byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal: return true;
                // NumberStyles.Any with the current culture accepts group separators, currency
                // symbols and surrounding spaces, so in an en-US culture "1,234" is a number.
                case string s: return decimal.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out _);
                default: return false;
            }
        }

        /// <summary>
        /// 값을 지정한 형으로 바꿉니다 (Nullable, enum 포함). 빈 문자열이나 바꿀 수 없는 값은 null.
        /// </summary>
        public static object Converter(this object value, Type type)
        {
            if (value == null || type == null) return null;
            // A value that already has the requested type is returned as it is, before any
            // Nullable unwrapping.
            if (type.IsInstanceOfType(value)) return value;
            // For int? the conversion targets int. The boxed int result can still be assigned to
            // an int? property.
            var target = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (value is string s)
                {
                    if (target == typeof(string)) return s;
                    // Blank text becomes null for every non-string target, so "" into int or int?
                    // gives null, not 0.
                    if (string.IsNullOrWhiteSpace(s)) return null;
                    // Enum names match regardless of case, and Enum.Parse also accepts numeric
                    // text such as "2".
                    if (target.IsEnum) return Enum.Parse(target, s, true);
                    if (target == typeof(Guid)) return Guid.Parse(s);
                    if (target == typeof(DateTimeOffset)) return DateTimeOffset.Parse(s, CultureInfo.CurrentCulture);
                    // Trimming lets " 42 " convert to 42.
                    return Convert.ChangeType(s.Trim(), target, CultureInfo.CurrentCulture);
                }
                // A non-string value for an enum target is taken as the enum's underlying number,
                // so 1 gives the member whose value is 1.
                if (target.IsEnum) return Enum.ToObject(target, value);
                return Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
            }
            catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException or ArgumentException)
            {
                // Only these four exception kinds become null; any other exception still reaches
                // the caller.
                return null;
            }
        }
    }

    public static class DictionaryExtensions
    {
        /// <summary>키의 값, 없으면 null.</summary>
        public static string FindValue(this IDictionary<string, string> dic, string key)
        {
            // A null dictionary or a null key gives null instead of an exception.
            return dic != null && key != null && dic.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>키의 값, 없으면 defaultValue.</summary>
        public static string GetValue(this IDictionary<string, string> dic, string key, string defaultValue)
        {
            return dic != null && key != null && dic.TryGetValue(key, out var value) ? value : defaultValue;
        }
    }

    public static class ListExtensions
    {
        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            // items is copied with ToList first, so passing the list itself as items adds each
            // element once instead of looping over a list that keeps growing.
            foreach (var item in items.ToList()) list.Add(item);
        }

        /// <summary>dynamic 항목 목록의 합계 (IEnumerable&lt;dynamic&gt;에서 Enumerable.Sum의 형 유추가 안 되는 경우).</summary>
        public static decimal Sum(this IEnumerable<object> source, Func<object, decimal> selector)
        {
            decimal sum = 0m;
            // An empty source gives 0. A total beyond the range of decimal throws
            // OverflowException.
            foreach (var item in source) sum += selector(item);
            return sum;
        }
    }
}
