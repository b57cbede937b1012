// Stand-in for Telerik UI for Blazor (not served here): TelerikGrid<TItem>, written from the library's callers only.
// A plain HTML table: shows Data (filtered, sorted and paged in memory) or, with OnRead, what the handler returns
// for the request; paging, header-click sorting, the filter row, selection, row click / double click, row and cell
// classes, column templates, group headers, footers, detail rows, row drag and drop, and the state.
using System.Collections;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;

namespace Telerik.Blazor.Components
{
    /// <summary>
    /// Draws an HTML table whose rows come from one of two places: Data, filtered, sorted and paged
    /// in memory through ToDataSourceResult, or whatever an OnRead handler sets for the same
    /// request. Columns register with a GridColumnRegistry that is passed down as a cascading
    /// value. A GridFragment then draws the table after them, so it sees the columns of this
    /// render. ReadAsync builds each request from the page, sorts, filter row, groups and search
    /// filter. Header clicks, filter typing, paging and SetStateAsync change these values and read
    /// again.
    /// </summary>
    public class TelerikGrid<TItem> : ComponentBase
    {
        [Parameter] public IEnumerable<TItem> Data { get; set; }
        [Parameter] public string Class { get; set; }
        [Parameter] public string Width { get; set; }
        [Parameter] public string Height { get; set; }
        [Parameter] public bool Pageable { get; set; }
        [Parameter] public int PageSize { get; set; }
        [Parameter] public bool Sortable { get; set; }
        /// <summary>
        /// Resizable, Reorderable, Groupable, Navigable, ShowColumnMenu and EnableLoaderContainer
        /// are accepted but never read here. None of the column resizing, reordering, group panel,
        /// keyboard navigation, column menu or loading indicator that Telerik draws for them
        /// appears.
        /// </summary>
        [Parameter] public bool Resizable { get; set; }
        [Parameter] public bool Reorderable { get; set; }
        [Parameter] public bool Groupable { get; set; }
        [Parameter] public bool Navigable { get; set; }
        [Parameter] public bool ShowColumnMenu { get; set; }
        [Parameter] public bool EnableLoaderContainer { get; set; }
        [Parameter] public bool RowDraggable { get; set; }
        /// <summary>
        /// RowHeight and ScrollMode are never read, so every row of the page is drawn. Telerik with
        /// GridScrollMode.Virtual draws only the rows in view, at the given row height.
        /// </summary>
        [Parameter] public decimal RowHeight { get; set; }
        [Parameter] public GridFilterMode FilterMode { get; set; }
        [Parameter] public GridScrollMode ScrollMode { get; set; }
        [Parameter] public GridSelectionMode SelectionMode { get; set; }
        [Parameter] public IEnumerable<TItem> SelectedItems { get; set; }
        [Parameter] public EventCallback<IEnumerable<TItem>> SelectedItemsChanged { get; set; }
        [Parameter] public EventCallback<GridRowClickEventArgs> OnRowClick { get; set; }
        [Parameter] public EventCallback<GridRowClickEventArgs> OnRowDoubleClick { get; set; }
        [Parameter] public EventCallback<GridCommandEventArgs> OnEdit { get; set; }
        [Parameter] public EventCallback<GridCommandEventArgs> OnUpdate { get; set; }
        [Parameter] public EventCallback<GridReadEventArgs> OnRead { get; set; }
        [Parameter] public EventCallback<int> PageChanged { get; set; }
        [Parameter] public Action<GridRowRenderEventArgs> OnRowRender { get; set; }
        [Parameter] public EventCallback<GridStateEventArgs<TItem>> OnStateInit { get; set; }
        [Parameter] public EventCallback<GridStateEventArgs<TItem>> OnStateChanged { get; set; }
        [Parameter] public EventCallback<GridRowDropEventArgs<TItem>> OnRowDrop { get; set; }
        [Parameter] public RenderFragment GridColumns { get; set; }
        [Parameter] public RenderFragment GridExport { get; set; }
        [Parameter] public RenderFragment<TItem> DetailTemplate { get; set; }

        private readonly GridColumnRegistry _columns = new();
        private List<TItem> _rows = new();
        private int _total, _page = 1;
        private int? _readFingerprint;
        private bool _initialized, _dragging;
        private TItem _dragged;
        private IEnumerable<TItem> _selectedParameter;
        private List<TItem> _selected = new();
        private List<TItem> _expanded = new();
        private List<GroupDescriptor> _groups = new();
        private IFilterDescriptor _searchFilter;
        private readonly List<SortDescriptor> _sorts = new();
        private readonly Dictionary<string, string> _filterRow = new();

        /// <summary>Rows per page in the request: 0 (all) unless Pageable; 10 when Pageable without a PageSize.</summary>
        private int RequestPageSize => Pageable ? (PageSize > 0 ? PageSize : 10) : 0;

        /// <summary>
        /// Only expanded rows, the search filter and the groups are carried here. Telerik's
        /// GridState also holds the page, sorts, filters, selected items and column states.
        /// SetStateAsync here cannot restore those and resets the page, sorts and filter row
        /// instead.
        /// </summary>
        public GridState<TItem> GetState() => new GridState<TItem>
        {
            ExpandedItems = new List<TItem>(_expanded),
            SearchFilter = _searchFilter,
            GroupDescriptors = new List<GroupDescriptor>(_groups),
        };

        /// <summary>Replaces the state: what the given state does not carry (page, sorts, filter row) starts over.</summary>
        public async Task SetStateAsync(GridState<TItem> state)
        {
            _expanded = state?.ExpandedItems?.ToList() ?? new();
            _searchFilter = state?.SearchFilter;
            _groups = state?.GroupDescriptors?.ToList() ?? new();
            _sorts.Clear();
            _filterRow.Clear();
            _page = 1;
            await ChangedAsync();
            StateHasChanged();
        }

        /// <summary>Column widths follow the content here, so there is nothing to fit.</summary>
        public Task AutoFitAllColumnsAsync() => Task.CompletedTask;

        protected override void OnInitialized() => _columns.Refresh = StateHasChanged;

        protected override async Task OnParametersSetAsync()
        {
            if (!ReferenceEquals(SelectedItems, _selectedParameter))
            {
                _selectedParameter = SelectedItems;
                _selected = SelectedItems?.ToList() ?? new();
            }
            if (!_initialized)
            {
                _initialized = true;
                // The handler gets an empty argument. Telerik passes the grid's state in it, so
                // its handler can set the initial sorts, filters, page and other values.
                await OnStateInit.InvokeAsync(new GridStateEventArgs<TItem>());
            }
            // Data is applied on every render. OnRead is raised again only when Data's rows changed (the
            // handler re-renders its component, which would otherwise raise it again, without end).
            if (OnRead.HasDelegate)
            {
                // Here OnRead is raised again whenever Data, or the identity of any of its rows,
                // changes. Telerik raises it at initialization, on user actions and on Rebind, not
                // on a changed Data parameter, and this class has no Rebind method.
                int fingerprint = Fingerprint();
                if (fingerprint == _readFingerprint) return;
                _readFingerprint = fingerprint;
            }
            await ReadAsync();
        }

        protected override void OnAfterRender(bool firstRender)
        {
            _columns.Settled = true;
            _columns.Touched = false;
        }

        private int Fingerprint()
        {
            var hash = new HashCode();
            hash.Add(RuntimeHelpers.GetHashCode(Data));
            foreach (var item in Data ?? Enumerable.Empty<TItem>())
                hash.Add(item is null ? 0 : typeof(TItem).IsValueType ? item.GetHashCode() : RuntimeHelpers.GetHashCode(item));
            return hash.ToHashCode();
        }

        private async Task ReadAsync()
        {
            var request = new DataSourceRequest { Page = _page, PageSize = RequestPageSize };
            foreach (var group in _groups)
                request.Sorts.Add(new SortDescriptor { Member = group.Member, SortDirection = group.SortDirection });
            foreach (var sort in _sorts)
                request.Sorts.Add(sort);
            foreach (var filter in _filterRow.Where(f => !string.IsNullOrEmpty(f.Value)))
                request.Filters.Add(new FilterDescriptor(filter.Key, FilterOperator.Contains, filter.Value) { MemberType = typeof(string) });
            if (_searchFilter != null)
                request.Filters.Add(_searchFilter);

            IEnumerable data;
            if (OnRead.HasDelegate)
            {
                var args = new GridReadEventArgs { Request = request };
                await OnRead.InvokeAsync(args);
                (data, _total) = (args.Data, args.Total);
            }
            else
            {
                var result = (Data ?? Enumerable.Empty<TItem>()).ToDataSourceResult(request);
                (data, _total) = (result.Data, result.Total);
            }
            _rows = data?.Cast<TItem>().ToList() ?? new();

            // Past the last page (rows removed): go to the last one.
            int lastPage = RequestPageSize > 0 ? Math.Max(1, (_total + RequestPageSize - 1) / RequestPageSize) : 1;
            if (_rows.Count == 0 && _page > lastPage)
            {
                _page = lastPage;
                await ReadAsync();
            }
        }

        private async Task ChangedAsync()
        {
            await ReadAsync();
            await OnStateChanged.InvokeAsync(new GridStateEventArgs<TItem>());
        }

        private async Task PageAsync(int page)
        {
            _page = page;
            await ReadAsync();
            await PageChanged.InvokeAsync(page);
            await OnStateChanged.InvokeAsync(new GridStateEventArgs<TItem>());
        }

        /// <summary>Header click: ascending, descending, then unsorted.</summary>
        private async Task SortAsync(string field)
        {
            var current = _sorts.FirstOrDefault(s => s.Member == field);
            _sorts.Clear();
            if (current == null || current.SortDirection == ListSortDirection.Ascending)
                _sorts.Add(new SortDescriptor { Member = field, SortDirection = current == null ? ListSortDirection.Ascending : ListSortDirection.Descending });
            await ChangedAsync();
        }

        private async Task FilterAsync(string field, string text)
        {
            _filterRow[field] = text;
            _page = 1;
            await ChangedAsync();
        }

        private async Task SelectAsync(List<TItem> items)
        {
            _selected = items;
            await SelectedItemsChanged.InvokeAsync(items);
        }

        private async Task RowClickAsync(TItem item, MouseEventArgs e)
        {
            await OnRowClick.InvokeAsync(new GridRowClickEventArgs { Item = item, EventArgs = e });
            // A row click selects even when the check box column sets CheckBoxOnlySelection.
            // Telerik honours that setting by selecting only through the check boxes.
            if (SelectionMode == GridSelectionMode.Single || (SelectionMode == GridSelectionMode.Multiple && !e.CtrlKey && !e.MetaKey))
                await SelectAsync(new List<TItem> { item });
            else if (SelectionMode == GridSelectionMode.Multiple)
                await ToggleAsync(item);
        }

        /// <summary>Check box or Ctrl+click: adds or removes one row (Single: that row only).</summary>
        private async Task ToggleAsync(TItem item)
        {
            if (SelectionMode == GridSelectionMode.None) return;
            var items = new List<TItem>(_selected);
            if (!items.Remove(item))
            {
                if (SelectionMode == GridSelectionMode.Single) items.Clear();
                items.Add(item);
            }
            await SelectAsync(items);
        }

        /// <summary>Header check box: selects the shown rows, or clears them when all are selected.</summary>
        private Task ToggleAllAsync() =>
            SelectAsync(_rows.All(_selected.Contains) ? _selected.Except(_rows).ToList() : _selected.Union(_rows).ToList());

        private async Task ToggleExpandAsync(TItem item)
        {
            if (!_expanded.Remove(item)) _expanded.Add(item);
            await OnStateChanged.InvokeAsync(new GridStateEventArgs<TItem>());
        }

        /// <summary>Dropped on a row further down: after it; further up: before it.</summary>
        private async Task DropAsync(TItem target)
        {
            if (!_dragging || EqualityComparer<TItem>.Default.Equals(_dragged, target)) return;
            _dragging = false;
            // Telerik takes the drop position from where the pointer is over the target row, and
            // Over is also possible. Here it comes only from the order of the two rows. For
            // example, row 3 dropped on row 5 gives After, and row 5 dropped on row 3 gives
            // Before.
            var position = _rows.IndexOf(_dragged) < _rows.IndexOf(target) ? GridRowDropPosition.After : GridRowDropPosition.Before;
            await OnRowDrop.InvokeAsync(new GridRowDropEventArgs<TItem> { Item = _dragged, DestinationItem = target, DropPosition = position });
        }

        private static bool IsVisible(object column) =>
            column is GridColumn c ? c.Visible != false && c.Parent?.Visible != false : ((GridCheckboxColumn)column).Visible != false;

        private IEnumerable<object> TopColumns() => _columns.Items.Where(c => (c as GridColumn)?.Parent == null);

        private IEnumerable<object> Children(GridColumn parent) => _columns.Items.Where(c => (c as GridColumn)?.Parent == parent);

        /// <summary>The columns that hold cells, in declared order (children of a header column in its place).</summary>
        private List<object> LeafColumns() => TopColumns()
            .SelectMany(c => c is GridColumn { Columns: not null } header ? Children(header) : new[] { c })
            .Where(IsVisible).ToList();

        // The columns register while the cascading value's content renders; the table is drawn by a child
        // component after them, so it sees the columns of this render.
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<GridColumnRegistry>>(0);
            builder.SetKey(_columns.Generation);
            builder.AddComponentParameter(1, "Value", _columns);
            builder.AddComponentParameter(2, "IsFixed", true);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(0, GridColumns);
                content.AddContent(1, GridExport);
                content.OpenComponent<GridFragment>(2);
                content.AddComponentParameter(3, "ChildContent", (RenderFragment)RenderGrid);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        // .k-grid > div > .k-grid-container > .k-grid-content > div > div > table (the callers' CSS follows this path).
        private void RenderGrid(RenderTreeBuilder builder)
        {
            var leaves = LeafColumns();
            var tops = TopColumns().Where(IsVisible).ToList();
            bool twoHeaderRows = tops.Any(c => c is GridColumn { Columns: not null });
            int span = leaves.Count + (DetailTemplate != null ? 1 : 0);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", $"k-grid {Class}");
            builder.AddAttribute(2, "style", $"display:flex;flex-direction:column;{Css("width", Width)}{Css("height", Height)}");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", "flex:1;min-height:0;display:flex;flex-direction:column");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "k-grid-container");
            builder.AddAttribute(7, "style", "flex:1;min-height:0;overflow:auto");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "k-grid-content");
            builder.OpenElement(10, "div");
            builder.OpenElement(11, "div");
            builder.OpenElement(12, "table");
            builder.AddAttribute(13, "class", "k-grid-table");
            builder.AddAttribute(14, "style", "width:100%;border-collapse:collapse");

            builder.OpenElement(15, "thead");
            builder.AddAttribute(16, "class", "k-grid-header");
            builder.AddAttribute(17, "style", "position:sticky;top:0;background:#fff;z-index:1");
            builder.OpenElement(18, "tr");
            if (DetailTemplate != null)
            {
                builder.OpenElement(19, "th");
                builder.AddAttribute(20, "class", "k-hierarchy-cell k-header");
                builder.AddAttribute(21, "rowspan", twoHeaderRows ? 2 : 1);
                builder.CloseElement();
            }
            foreach (var column in tops)
            {
                if (column is GridColumn { Columns: not null } header)
                {
                    int count = leaves.Count(c => (c as GridColumn)?.Parent == header);
                    if (count == 0) continue;
                    builder.OpenElement(22, "th");
                    builder.AddAttribute(23, "class", $"k-header {header.HeaderClass}");
                    builder.AddAttribute(24, "colspan", count);
                    builder.AddContent(25, header.Title);
                    builder.CloseElement();
                }
                else
                    builder.AddContent(26, HeaderCell(column, twoHeaderRows ? 2 : 1));
            }
            builder.CloseElement();
            if (twoHeaderRows)
            {
                builder.OpenElement(27, "tr");
                foreach (var column in leaves.Where(c => (c as GridColumn)?.Parent != null))
                    builder.AddContent(28, HeaderCell(column, 1));
                builder.CloseElement();
            }
            if (FilterMode == GridFilterMode.FilterRow)
            {
                builder.OpenElement(29, "tr");
                builder.AddAttribute(30, "class", "k-filter-row");
                if (DetailTemplate != null) builder.AddMarkupContent(31, "<td></td>");
                foreach (var column in leaves)
                {
                    builder.OpenElement(32, "td");
                    if (column is GridColumn { Field: not null } c)
                    {
                        builder.OpenElement(33, "input");
                        builder.AddAttribute(34, "type", "text");
                        builder.AddAttribute(35, "class", "k-textbox");
                        builder.AddAttribute(36, "style", "width:100%;box-sizing:border-box");
                        builder.AddAttribute(37, "value", _filterRow.GetValueOrDefault(c.Field));
                        // Every field gets a plain text box that filters with Contains on the text
                        // of the value, on each keystroke. Telerik gives each column type its own
                        // filter editor and default operator, and waits briefly after typing
                        // before filtering.
                        builder.AddAttribute(38, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => FilterAsync(c.Field, e.Value?.ToString())));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(39, "tbody");
            object[] previousKeys = null;
            foreach (var item in _rows)
            {
                if (_groups.Count > 0)
                {
                    var keys = _groups.Select(g => QueryableExtensions.GetMember(item, g.Member)).ToArray();
                    int level = 0;
                    while (previousKeys != null && level < keys.Length && Equals(keys[level], previousKeys[level])) level++;
                    for (; level < keys.Length; level++)
                        builder.AddContent(40, GroupHeaderRow(_groups[level].Member, keys[level], level, span));
                    previousKeys = keys;
                }
                builder.AddContent(41, Row(item, leaves, span));
            }
            if (_rows.Count == 0)
            {
                builder.OpenElement(42, "tr");
                builder.AddAttribute(43, "class", "k-grid-norecords");
                builder.OpenElement(44, "td");
                builder.AddAttribute(45, "colspan", Math.Max(span, 1));
                builder.AddContent(46, "No records available.");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            if (leaves.Any(c => c is GridColumn { FooterTemplate: not null }))
            {
                builder.OpenElement(47, "tfoot");
                builder.OpenElement(48, "tr");
                builder.AddAttribute(49, "class", "k-footer-template");
                if (DetailTemplate != null) builder.AddMarkupContent(50, "<td></td>");
                foreach (var column in leaves)
                {
                    builder.OpenElement(51, "td");
                    if (column is GridColumn { FooterTemplate: not null } c)
                        builder.AddContent(52, c.FooterTemplate(new FooterTemplateContext()));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            if (Pageable)
            {
                builder.OpenComponent<TelerikPager>(53);
                builder.AddComponentParameter(54, "Class", "k-grid-pager");
                builder.AddComponentParameter(55, "Total", _total);
                builder.AddComponentParameter(56, "PageSize", RequestPageSize);
                builder.AddComponentParameter(57, "Page", _page);
                builder.AddComponentParameter(58, "PageChanged", EventCallback.Factory.Create<int>(this, PageAsync));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        private static string Css(string name, string value) => string.IsNullOrEmpty(value) ? "" : $"{name}:{value};";

        private RenderFragment HeaderCell(object column, int rowSpan) => builder =>
        {
            builder.OpenElement(0, "th");
            builder.AddAttribute(1, "rowspan", rowSpan);
            if (column is GridCheckboxColumn check)
            {
                builder.AddAttribute(2, "class", "k-header");
                builder.AddAttribute(3, "style", Css("width", check.Width));
                if (check.SelectAll && SelectionMode == GridSelectionMode.Multiple)
                {
                    builder.OpenElement(4, "input");
                    builder.AddAttribute(5, "type", "checkbox");
                    builder.AddAttribute(6, "checked", _rows.Count > 0 && _rows.All(_selected.Contains));
                    builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ToggleAllAsync));
                    builder.CloseElement();
                }
            }
            else if (column is GridColumn c)
            {
                bool sortable = Sortable && !string.IsNullOrEmpty(c.Field);
                var sort = sortable ? _sorts.FirstOrDefault(s => s.Member == c.Field) : null;
                builder.AddAttribute(8, "class", $"k-header {c.HeaderClass}");
                builder.AddAttribute(9, "style", Css("width", c.Width) + (sortable ? "cursor:pointer" : ""));
                if (sortable) builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SortAsync(c.Field)));
                builder.AddContent(11, c.Title ?? c.Field);
                if (sort != null) builder.AddContent(12, sort.SortDirection == ListSortDirection.Ascending ? " ▲" : " ▼");
            }
            builder.CloseElement();
        };

        private RenderFragment GroupHeaderRow(string member, object value, int level, int span) => builder =>
        {
            var column = _columns.Items.OfType<GridColumn>().FirstOrDefault(c => c.Field == member);
            builder.OpenElement(0, "tr");
            builder.AddAttribute(1, "class", "k-grouping-row");
            builder.OpenElement(2, "td");
            builder.AddAttribute(3, "colspan", span);
            builder.AddAttribute(4, "style", $"padding-left:{level + 1}em;font-weight:bold");
            if (column?.GroupHeaderTemplate != null)
                builder.AddContent(5, column.GroupHeaderTemplate(new GridGroupHeaderTemplateContext { Value = value }));
            else
                builder.AddContent(6, $"{(string.IsNullOrEmpty(column?.Title) ? member : column.Title)}: {value}");
            builder.CloseElement();
            builder.CloseElement();
        };

        private RenderFragment Row(TItem item, List<object> leaves, int span) => builder =>
        {
            var rowArgs = new GridRowRenderEventArgs { Item = item };
            OnRowRender?.Invoke(rowArgs);
            bool selected = _selected.Contains(item), expanded = DetailTemplate != null && _expanded.Contains(item);

            builder.OpenElement(0, "tr");
            builder.AddAttribute(1, "class", $"k-master-row {rowArgs.Class}{(selected ? " k-selected" : "")}");
            builder.AddAttribute(2, "style", selected ? "background:#dbeafe" : null);
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => RowClickAsync(item, e)));
            builder.AddAttribute(4, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnRowDoubleClick.InvokeAsync(new GridRowClickEventArgs { Item = item, EventArgs = e })));
            if (RowDraggable)
            {
                builder.AddAttribute(5, "draggable", "true");
                builder.AddAttribute(6, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => { _dragged = item; _dragging = true; }));
                builder.AddEventPreventDefaultAttribute(8, "ondragover", true);
                builder.AddAttribute(9, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => DropAsync(item)));
            }
            if (DetailTemplate != null)
            {
                builder.OpenElement(10, "td");
                builder.AddAttribute(11, "class", "k-hierarchy-cell");
                builder.OpenElement(12, "button");
                builder.AddAttribute(13, "type", "button");
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleExpandAsync(item)));
                builder.AddEventStopPropagationAttribute(15, "onclick", true);
                builder.AddContent(16, expanded ? "−" : "+");
                builder.CloseElement();
                builder.CloseElement();
            }
            foreach (var column in leaves)
            {
                var cellArgs = new GridCellRenderEventArgs();
                builder.OpenElement(17, "td");
                if (column is GridCheckboxColumn check)
                {
                    check.OnCellRender?.Invoke(cellArgs);
                    builder.AddAttribute(18, "class", cellArgs.Class);
                    builder.OpenElement(19, "input");
                    builder.AddAttribute(20, "type", "checkbox");
                    builder.AddAttribute(21, "checked", selected);
                    builder.AddAttribute(22, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleAsync(item)));
                    builder.AddEventStopPropagationAttribute(23, "onclick", true);
                    builder.CloseElement();
                }
                else if (column is GridColumn c)
                {
                    c.OnCellRender?.Invoke(cellArgs);
                    builder.AddAttribute(24, "class", cellArgs.Class);
                    builder.AddAttribute(25, "style", c.TextAlign == null ? null : $"text-align:{c.TextAlign.ToString().ToLowerInvariant()}");
                    if (c.Editable)
                    {
                        // A click raises OnEdit and leaving the cell raises OnUpdate, with no
                        // editor drawn in the cell. Telerik puts an editor in the cell according
                        // to the grid's EditMode and raises OnUpdate with the edited item.
                        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdit.InvokeAsync(new GridCommandEventArgs { Item = item })));
                        builder.AddAttribute(27, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, () => OnUpdate.InvokeAsync(new GridCommandEventArgs { Item = item })));
                    }
                    if (c.Template != null)
                        builder.AddContent(28, c.Template(item));
                    else
                        builder.AddContent(29, QueryableExtensions.GetMember(item, c.Field)?.ToString());
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            if (expanded)
            {
                builder.OpenElement(30, "tr");
                builder.AddAttribute(31, "class", "k-detail-row");
                builder.OpenElement(32, "td");
                builder.AddAttribute(33, "colspan", span);
                builder.AddContent(34, DetailTemplate(item));
                builder.CloseElement();
                builder.CloseElement();
            }
        };
    }

    /// <summary>Draws a fragment as a component of its own, so that it renders after the components before it.</summary>
    internal sealed class GridFragment : ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
    }
}
