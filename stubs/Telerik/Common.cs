// Stand-in for Telerik UI for Blazor (not served here): the enums and data-source types that the library's
// callers name. Written from the callers only.
using System.Collections;

namespace Telerik.Blazor
{
    public enum GridFilterMode { None, FilterRow }
    public enum GridSelectionMode { None, Single, Multiple }
    public enum GridScrollMode { Scrollable }
    public enum GridRowDropPosition { Before, After }
    public enum DropDownScrollMode { Scrollable, Virtual }
    public enum StringFilterOperator { StartsWith, Contains }
    public enum ColumnTextAlign { Left, Center, Right }
    public enum GanttTreeListEditMode { Popup }
}

namespace Telerik.DataSource
{
    public interface IFilterDescriptor { }

    public enum FilterOperator { IsEqualTo, StartsWith, Contains }

    public enum FilterCompositionLogicalOperator { And, Or }

    public enum ListSortDirection { Ascending, Descending }

    /// <summary>One condition on one member (property path) of the rows.</summary>
    public class FilterDescriptor : IFilterDescriptor
    {
        public FilterDescriptor() { }

        public FilterDescriptor(string member, FilterOperator filterOperator, object filterValue)
        {
            Member = member;
            Operator = filterOperator;
            Value = filterValue;
        }

        public string Member { get; set; }
        public FilterOperator Operator { get; set; }
        public object Value { get; set; }
        public Type MemberType { get; set; }
    }

    /// <summary>Several filters joined by And / Or.</summary>
    public class CompositeFilterDescriptor : IFilterDescriptor
    {
        public FilterCompositionLogicalOperator LogicalOperator { get; set; }
        public IList<IFilterDescriptor> FilterDescriptors { get; set; } = new List<IFilterDescriptor>();
    }

    public class SortDescriptor
    {
        public string Member { get; set; }
        public ListSortDirection SortDirection { get; set; }
    }

    public class GroupDescriptor
    {
        public string Member { get; set; }
        public ListSortDirection SortDirection { get; set; }
    }

    /// <summary>What a data-bound component asks for: page (1-based), page size (0 = all), sorts and filters.</summary>
    public class DataSourceRequest
    {
        public int Page { get; set; } = 1;
        public int PageSize { get; set; }
        public IList<SortDescriptor> Sorts { get; set; } = new List<SortDescriptor>();
        public IList<IFilterDescriptor> Filters { get; set; } = new List<IFilterDescriptor>();
    }

    public class DataSourceResult
    {
        public IEnumerable Data { get; set; }
        public int Total { get; set; }
    }
}
