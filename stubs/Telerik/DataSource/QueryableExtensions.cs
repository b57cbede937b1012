// Stand-in for Telerik UI for Blazor (not served here): ToDataSourceResult, written from the library's callers only.
// Applies a DataSourceRequest to rows in memory: filters, then sorts, then the page.
using System.Collections;
using System.Reflection;

namespace Telerik.DataSource.Extensions
{
    public static class QueryableExtensions
    {
        /// <summary>Filters (And at the top level), sorts and pages the rows; Total counts the rows after filtering.</summary>
        public static DataSourceResult ToDataSourceResult(this IEnumerable enumerable, DataSourceRequest request)
        {
            request ??= new DataSourceRequest();
            var rows = (enumerable ?? Array.Empty<object>()).Cast<object>().Where(x => request.Filters.All(f => Matches(x, f))).ToList();
            IEnumerable<object> result = rows;
            IOrderedEnumerable<object> sorted = null;
            foreach (var sort in request.Sorts)
            {
                Func<object, object> key = x => GetMember(x, sort.Member);
                bool asc = sort.SortDirection == ListSortDirection.Ascending;
                sorted = sorted == null ? (asc ? rows.OrderBy(key, Comparer<object>.Default) : rows.OrderByDescending(key, Comparer<object>.Default))
                                        : (asc ? sorted.ThenBy(key, Comparer<object>.Default) : sorted.ThenByDescending(key, Comparer<object>.Default));
                result = sorted;
            }
            if (request.PageSize > 0)
                result = result.Skip((Math.Max(request.Page, 1) - 1) * request.PageSize).Take(request.PageSize);
            return new DataSourceResult { Data = result.ToList(), Total = rows.Count };
        }

        private static bool Matches(object row, IFilterDescriptor filter)
        {
            if (filter is CompositeFilterDescriptor composite)
            {
                if (composite.FilterDescriptors.Count == 0) return true;
                return composite.LogicalOperator == FilterCompositionLogicalOperator.Or
                    ? composite.FilterDescriptors.Any(f => Matches(row, f))
                    : composite.FilterDescriptors.All(f => Matches(row, f));
            }
            if (filter is not FilterDescriptor descriptor) return true;

            object value = GetMember(row, descriptor.Member);
            if (descriptor.Operator == FilterOperator.IsEqualTo)
            {
                if (value == null || descriptor.Value == null) return value == null && descriptor.Value == null;
                if (value is string s) return string.Equals(s, Convert.ToString(descriptor.Value), StringComparison.OrdinalIgnoreCase);
                try { return Equals(value, Convert.ChangeType(descriptor.Value, value.GetType())); }
                catch { return Convert.ToString(value) == Convert.ToString(descriptor.Value); }
            }
            // Contains / StartsWith compare the text of the value; an empty word restricts nothing.
            string word = Convert.ToString(descriptor.Value);
            if (string.IsNullOrEmpty(word)) return true;
            string text = Convert.ToString(value) ?? "";
            return descriptor.Operator == FilterOperator.StartsWith
                ? text.StartsWith(word, StringComparison.OrdinalIgnoreCase)
                : text.Contains(word, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The value at a dotted property path ("Item.ItemCode"); null when a step is missing or null.</summary>
        internal static object GetMember(object row, string path)
        {
            if (string.IsNullOrEmpty(path)) return row;
            foreach (string name in path.Split('.'))
            {
                if (row == null) return null;
                PropertyInfo property = row.GetType().GetProperties().FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
                row = property?.GetValue(row);
            }
            return row;
        }
    }
}
