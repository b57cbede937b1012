// Stand-in for Telerik UI for Blazor (not served here): helpers shared by the input and drop-down stand-ins.
// Written from the callers only.
using System.Globalization;

namespace Telerik.Blazor.Components
{
    /// <summary>Reads a named field of a data item and converts entered values to a component's value type.</summary>
    internal static class EditorValue
    {
        /// <summary>The property <paramref name="field"/> of <paramref name="item"/>; the item itself when no field is named.</summary>
        public static object Field(object item, string field)
            => item == null || string.IsNullOrEmpty(field) ? item : item.GetType().GetProperty(field)?.GetValue(item);

        public static string Text(object item, string field) => Convert.ToString(Field(item, field), CultureInfo.CurrentCulture);

        /// <summary>null or "" gives default(T); a value of another type goes through Convert (T may be nullable or object).</summary>
        public static T To<T>(object value)
        {
            if (value is T t) return t;
            if (value == null || value is string { Length: 0 }) return default;
            return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.CurrentCulture);
        }

        /// <summary>Equal, or equal as text (a bound value of type object may hold "10" for a field holding 10).</summary>
        public static bool Same(object a, object b) => Equals(a, b) || a != null && b != null && a.ToString() == b.ToString();
    }
}
