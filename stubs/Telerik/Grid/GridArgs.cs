// Stand-in for Telerik UI for Blazor (not served here): the grid's event args, template contexts and state,
// written from the library's callers only.
using System.Collections;
using Telerik.DataSource;

namespace Telerik.Blazor.Components
{
    /// <summary>A row click or double click: the row and the browser's MouseEventArgs.</summary>
    public class GridRowClickEventArgs
    {
        public object Item { get; set; }
        public EventArgs EventArgs { get; set; }
    }

    public class GridCommandEventArgs
    {
        public object Item { get; set; }
    }

    /// <summary>OnRead: the handler reads Request and sets Data (the rows of the page) and Total (all rows).</summary>
    public class GridReadEventArgs
    {
        public DataSourceRequest Request { get; set; }
        public IEnumerable Data { get; set; }
        public int Total { get; set; }
    }

    /// <summary>Raised for each row as it is drawn; Class goes onto the row.</summary>
    public class GridRowRenderEventArgs
    {
        public object Item { get; set; }
        public string Class { get; set; }
    }

    /// <summary>Raised for each cell of a column as it is drawn; Class goes onto the cell.</summary>
    public class GridCellRenderEventArgs
    {
        public string Class { get; set; }
    }

    public class GridStateEventArgs<TItem> { }

    /// <summary>A row dropped on another row, before or after it.</summary>
    public class GridRowDropEventArgs<TItem>
    {
        public TItem Item { get; set; }
        public TItem DestinationItem { get; set; }
        public GridRowDropPosition DropPosition { get; set; }
    }

    /// <summary>The value shared by the rows under a group header.</summary>
    public class GridGroupHeaderTemplateContext
    {
        public object Value { get; set; }
    }

    public class FooterTemplateContext { }

    /// <summary>The grid's state: expanded detail rows, the search filter and the groups.</summary>
    public class GridState<TItem>
    {
        public ICollection<TItem> ExpandedItems { get; set; }
        public IFilterDescriptor SearchFilter { get; set; }
        public ICollection<GroupDescriptor> GroupDescriptors { get; set; }
    }
}
