/*
 * Wraps Telerik's Blazor grid as a generic component whose columns, cell editors and footers are
 * all generated from the EntityFieldDetail list in ColumnsSource and whose cells read and write
 * row properties by FieldName path. BuildRenderTree emits a card with an optional search box and
 * Excel button, a hidden item-lookup popup grid, and the main grid, which gets each page from
 * OnReadHandler. The browser script "RsGrid" is set up after the first render with a reference to
 * this instance and reports the current cell back through the JSInvokable methods. Those methods
 * fill RowIndex and ColIndex, which the edit and link handlers use to build the events they raise.
 * Typing in the search box sets FilterWord, and a debounced worker applies it as the grid's
 * SearchFilter. The Excel button copies the visible columns into a DataTable, writes it with
 * MiniExcel and downloads the bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Elvavo.RxControls.Data.Entity;
using BlazorDownloadFile;

using MiniExcelLibs;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using System.Reflection;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using JalveTec.RxComponents._keenthemes;
using JalveTec.RsComponent;
using Microsoft.JSInterop;
using System.Collections.ObjectModel;
using RxMES.Core.Model.MM;
using RxMES.Core.Model.BS;
using RxMES.Core.Model.System;
using JalveTec.Common;
using JalveTec.Common.AppCommon;
using static JalveTec.Common.AppCommon.AppCommon;
using System.Data;

namespace JalveTec.RxComponents.Component
{
    /// <summary>
    /// Rows are of type TItem and come from ItemsSource. The templates reach their values only by
    /// reflection over the FieldName paths in ColumnsSource, so nothing here depends on TItem's
    /// members.
    /// </summary>
    public class RsGrid<TItem> : ComponentBase
    {
        /// <summary>
        /// Holds one run of adjacent columns that share a ColumnGroup value. _GridColumns turns
        /// each run into a parent GridColumn whose children are the run's columns.
        /// </summary>
        public class RsGridGroupHeader
        {
            public string Header { get; set; }
            /// <summary>
            /// Filled only for the first run. Whether a group header is locked is decided from its
            /// columns' Gc_Fix instead.
            /// </summary>
            public bool Fix { get; set; }

            /// <summary>
            /// Starts as an empty list so _GridColumns can add columns right after creating a
            /// group.
            /// </summary>
            public List<EntityFieldDetail> Columns { get; set; } = new List<EntityFieldDetail>();
        }

        /// <summary>
        /// Hand-written render tree. The sequence numbers are fixed per call site so the diff can
        /// match nodes between renders, and every Open call must be paired with a Close. Nesting
        /// is: outer div, body div, optional toolbar, then a relative div that holds the lookup
        /// overlay and the main grid.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            // With IsCardStyle off both wrapper divs get an empty class, so the grid renders
            // without card chrome.
            __builder.AddAttribute(1, "class", IsCardStyle ? "card card-flush" : "");
            // Key-up events from anywhere inside the component bubble here, which is how OnKeyUp
            // sees Ctrl+F12 while focus is in a cell.
            __builder.AddAttribute(2, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyUp));
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", IsCardStyle ? "card-body pt-5" : "");
            // The toolbar row is built when either the search box or the export button is enabled.
            // The left div is emitted even when empty, so justify-content-between keeps the export
            // button on the right.
            if (IsShowSearchToolbar || IsShowExportExcel)
            {
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "d-flex justify-content-between mb-3");
                __builder.OpenElement(7, "div");
                __builder.AddAttribute(8, "class", "min-w-300px max-w-300px d-flex align-items-center");
                if (IsShowSearchToolbar)
                {
                    // Static search icon, positioned absolutely over the left padding (ps-14) of
                    // the input that follows.
                    __builder.AddMarkupContent(9, "<span class=\"svg-icon svg-icon-1 position-absolute ms-4\"><svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><rect opacity=\"0.5\" x=\"17.0365\" y=\"15.1223\" width=\"8.15546\" height=\"2\" rx=\"1\" transform=\"rotate(45 17.0365 15.1223)\" fill=\"currentColor\"></rect>\r\n                                <path d=\"M11 19C6.55556 19 3 15.4444 3 11C3 6.55556 6.55556 3 11 3C15.4444 3 19 6.55556 19 11C19 15.4444 15.4444 19 11 19ZM11 5C7.53333 5 5 7.53333 5 11C5 14.4667 7.53333 17 11 17C14.4667 17 17 14.4667 17 11C17 7.53333 14.4667 5 11 5Z\" fill=\"currentColor\"></path></svg></span>");
                    __builder.OpenElement(10, "input");
                    __builder.AddAttribute(11, "type", "text");
                    __builder.AddAttribute(12, "data-kt-ecommerce-edit-order-filter", "search");
                    // Key-up starts or extends the debounced search in OnDataSearch. The input
                    // event below fires before key-up, so FilterWord already holds the new text
                    // when the deadline is pushed.
                    __builder.AddAttribute(13, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnDataSearch));
                    // Copies the raw text on every keystroke, independent of the change binding
                    // that follows.
                    __builder.AddAttribute(14, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnFilterWordInput));
                    __builder.AddAttribute(15, "class", "form-control form-control-solid w-100 ps-14 h-34px");
                    __builder.AddAttribute(16, "placeholder", "Search Data");
                    // value plus onchange form a two-way binding to DisplayFilterWord that updates
                    // only on change. The search itself reads FilterWord, not DisplayFilterWord.
                    __builder.AddAttribute(17, "value", BindConverter.FormatValue(DisplayFilterWord));
                    __builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, __value => DisplayFilterWord = __value, DisplayFilterWord));
                    // Tells the renderer the browser may change "value" itself, so the diff
                    // doesn't fight the user's typing.
                    __builder.SetUpdatesAttributeName("value");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.OpenElement(20, "div");
                __builder.AddAttribute(21, "class", "text-right pe-1");
                if (IsShowExportExcel)
                {
                    __builder.OpenElement(22, "button");
                    __builder.AddAttribute(23, "class", "btn btn-light btn-sm btn-active-success my-5");
                    // Passes an empty name, so RsExportExcelFile builds an "excel_export_" name
                    // with the tick count.
                    __builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ExportExcel("")));
                    __builder.AddMarkupContent(25, "<i class=\"fa-solid fa-download\"></i>\r\n                            ");
                    __builder.AddMarkupContent(26, "<span>EXCEL</span>");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.OpenElement(27, "div");
            __builder.AddAttribute(28, "class", "position-relative");

            // Item lookup popup used by Link-ItemCode cells
            __builder.OpenElement(29, "div");
            // The id is built from GridName, so each grid instance has its own overlay.
            // OnInitializedAsync must therefore have set GridName before this first render.
            __builder.AddAttribute(30, "id", GridName + "-overlay");
            // Starts hidden through d-none and sits absolutely above the main grid through
            // z-index-3.
            __builder.AddAttribute(31, "class", "d-none bg-light rounded-2 overflow-hidden z-index-3 position-absolute");
            __builder.AddAttribute(32, "style", "margin: 0px; min-width:300px;min-height:300px;");
            __builder.OpenElement(33, "div");
            __builder.AddAttribute(34, "class", "row g-0");
            // The lookup grid shows _Grid2_ItemSource, which _LinkItemCode_Fileter rebuilds as the
            // user types in a Link-ItemCode cell. Clicking a row goes to _Grid2_OnRowClickHandler.
            __builder.OpenComponent<TelerikGrid<ItemMaster>>(35);
            __builder.AddAttribute(36, "Data", _Grid2_ItemSource);
            __builder.AddAttribute(37, "SelectedItems", _Grid2_SelectedItem);
            // Built-in selection is off. The clicked item is tracked by hand in
            // _Grid2_SelectedItem.
            __builder.AddAttribute(38, "SelectionMode", GridSelectionMode.None);
            __builder.AddAttribute(39, "Navigable", true);
            __builder.AddAttribute(40, "Pageable", false);
            __builder.AddAttribute(41, "Height", "400px");
            // _Grid2_Class is set in OnInitializedAsync and combines GridName with the popup-only
            // classes.
            __builder.AddAttribute(42, "Class", _Grid2_Class);
            __builder.AddAttribute(43, "Width", "400px");
            __builder.AddAttribute(44, "RowHeight", 20m);
            __builder.AddAttribute(45, "OnRowClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, _Grid2_OnRowClickHandler));
            __builder.AddAttribute(46, "Sortable", false);
            __builder.AddAttribute(47, "GridColumns", new RenderFragment(_Grid2_Columns));
            // Keeps a handle to the lookup grid in LnkTGrid after each render.
            __builder.AddComponentReferenceCapture(66, component => LnkTGrid = (TelerikGrid<ItemMaster>)component);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();

            // Main grid. OnReadHandler answers every data request from the in-memory ItemsSource,
            // so paging, sorting and the search filter all run in process.
            __builder.OpenComponent<TelerikGrid<TItem>>(67);
            __builder.AddAttribute(68, "Data", ItemsSource);
            // Keyboard navigation follows UseKeyCursor, and keyboard row clicks then arrive as
            // KeyboardEventArgs in OnRowClickHandler.
            __builder.AddAttribute(69, "Navigable", UseKeyCursor);
            __builder.AddAttribute(70, "ScrollMode", ScrollMode);
            __builder.AddAttribute(71, "RowHeight", (decimal)RowHeight);
            // RowHeight is an int parameter (default 41) converted to the decimal the grid
            // expects.
            __builder.AddAttribute(72, "Pageable", IsPageable);
            __builder.AddAttribute(73, "Sortable", IsSortable);
            __builder.AddAttribute(74, "Groupable", false);
            __builder.AddAttribute(75, "OnRead", EventCallback.Factory.Create<GridReadEventArgs>(this, OnReadHandler));
            // _GridWidth and _GridHeight turn the numeric parameters into CSS sizes, and give an
            // empty string when the value is 0.
            __builder.AddAttribute(76, "Width", _GridWidth);
            __builder.AddAttribute(77, "Height", _GridHeight);
            __builder.AddAttribute(78, "PageSize", PageSize);
            __builder.AddAttribute(79, "PageChanged", EventCallback.Factory.Create<int>(this, OnPageChangedHandler));
            // The same list instance the parent passed. OnSelectedChangedHandler edits it in place
            // in Single mode.
            __builder.AddAttribute(80, "SelectedItems", SelectedItems);
            __builder.AddAttribute(81, "SelectedItemsChanged", EventCallback.Factory.Create<IEnumerable<TItem>>(this, OnSelectedChangedHandler));
            __builder.AddAttribute(82, "OnRowDoubleClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, RowDoubleClickHandler));
            __builder.AddAttribute(83, "OnRowClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, OnRowClickHandler));
            // A plain Action rather than an EventCallback, so OnRowRenderHandler runs
            // synchronously for each row without a re-render.
            __builder.AddAttribute(84, "OnRowRender", new Action<GridRowRenderEventArgs>(OnRowRenderHandler));
            __builder.AddAttribute(85, "Reorderable", false);
            __builder.AddAttribute(86, "SelectionMode", SelectionMode);
            __builder.AddAttribute(87, "FilterMode", FilterMode);
            // The state handlers re-run the script's control setup and then forward to the
            // parent's callbacks.
            __builder.AddAttribute(88, "OnStateInit", EventCallback.Factory.Create<GridStateEventArgs<TItem>>(this, OnStateInitHandler));
            __builder.AddAttribute(89, "OnStateChanged", EventCallback.Factory.Create<GridStateEventArgs<TItem>>(this, OnStateChangedHandler));
            __builder.AddAttribute(90, "Class", GridClass);
            __builder.AddAttribute(91, "EnableLoaderContainer", false);
            __builder.AddAttribute(92, "Resizable", true);
            __builder.AddAttribute(93, "RowDraggable", RowDraggable);
            // When null the grid has no expandable detail rows, and ExpandAll and the expansion in
            // OnRowRenderHandler do nothing.
            __builder.AddAttribute(94, "DetailTemplate", DetailTemplate);
            __builder.AddAttribute(95, "OnRowDrop", EventCallback.Factory.Create<GridRowDropEventArgs<TItem>>(this, OnRowDropHandler));
            // Configures the grid's own Excel export. This is separate from the toolbar button,
            // which goes through MiniExcel.
            __builder.AddAttribute(96, "GridExport", new RenderFragment(_GridExport));
            __builder.AddAttribute(100, "GridColumns", new RenderFragment(_GridColumns));
            // TGrid is reassigned on every render. It is null until the first render completes,
            // and ExpandAll, TGridSearch, SortGroup and Autofit depend on it.
            __builder.AddComponentReferenceCapture(174, component => TGrid = (TelerikGrid<TItem>)component);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        private void OnFilterWordInput(ChangeEventArgs args)
        {
            // A null input value leaves FilterWord null. TGridSearch and _OnDataSearch both handle
            // null with "?.Trim()".
            FilterWord = args.Value?.ToString();
        }

        /// <summary>
        /// Builds the two lookup columns that LiniItemInit puts in _Grid2_ColumnsSource. A width of
        /// 0 becomes "" so the column sizes itself, and 120 becomes "120px".
        /// </summary>
        private void _Grid2_Columns(RenderTreeBuilder __builder2)
        {
            foreach (var columnInfo in _Grid2_ColumnsSource)
            {
                string width = columnInfo.Gc_Width == 0 ? "" : columnInfo.Gc_Width.ToString() + "px";

                // Any Gc_Align other than exactly "Center" or "Right", including null, leaves text
                // left-aligned.
                ColumnTextAlign align = ColumnTextAlign.Left;
                if (columnInfo.Gc_Align == "Center")
                {
                    align = ColumnTextAlign.Center;
                }
                else if (columnInfo.Gc_Align == "Right")
                {
                    align = ColumnTextAlign.Right;
                }

                // A RowGroupHeader column is groupable but invisible. It exists only to supply a
                // header template for groups built on its field.
                if (columnInfo.Gc_Group_Type == "RowGroupHeader")
                {
                    __builder2.OpenComponent<GridColumn>(48);
                    __builder2.AddAttribute(49, "Field", columnInfo.FieldName);
                    __builder2.AddAttribute(50, "Title", "");
                    __builder2.AddAttribute(51, "Groupable", true);
                    __builder2.AddAttribute(52, "Visible", (bool?)false);
                    __builder2.AddAttribute(53, "GroupHeaderTemplate", new RenderFragment<GridGroupHeaderTemplateContext>(_GroupHeaderTemplate));
                    __builder2.CloseComponent();
                }
                else
                {
                    // A column's own Template takes precedence; otherwise the type-driven template
                    // from _Bind_ColumnTemplate is used.
                    RenderFragment<object> template = columnInfo.Template ?? _Bind_ColumnTemplate(columnInfo, false);
                    __builder2.OpenComponent<GridColumn>(58);
                    __builder2.AddAttribute(59, "Template", template);
                    __builder2.AddAttribute(60, "Field", columnInfo.FieldName);
                    __builder2.AddAttribute(61, "MinResizableWidth", (decimal)columnInfo.Gc_MinWidth);
                    __builder2.AddAttribute(62, "MaxResizableWidth", (decimal)columnInfo.Gc_MaxWidth);
                    __builder2.AddAttribute(63, "Title", columnInfo.DisplayColumnName);
                    __builder2.AddAttribute(64, "TextAlign", (ColumnTextAlign?)align);
                    __builder2.AddAttribute(65, "Width", width);
                    __builder2.CloseComponent();
                }
            }
        }

        /// <summary>
        /// Renders the group value as text. Clicking it forwards the whole group context to
        /// OnGroupHeaderClick through _OnGroupHeaderClick.
        /// </summary>
        private RenderFragment _GroupHeaderTemplate(GridGroupHeaderTemplateContext context) => __builder3 =>
        {
            __builder3.OpenElement(54, "div");
            __builder3.OpenElement(55, "span");
            __builder3.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _OnGroupHeaderClick(context)));
            __builder3.AddContent(57, context.Value);
            __builder3.CloseElement();
            __builder3.CloseElement();
        };

        private void _GridExport(RenderTreeBuilder __builder2)
        {
            // The file name is fixed here. AllPages comes from ExportAllPages, which is set to
            // true.
            __builder2.OpenComponent<GridExcelExport>(97);
            __builder2.AddAttribute(98, "FileName", "export-excel");
            __builder2.AddAttribute(99, "AllPages", ExportAllPages);
            __builder2.CloseComponent();
        }

        /// <summary>
        /// Column order is: checkbox, badge, then data columns. CellColumn subtracts the same
        /// leading cells, so this order and that method must change together.
        /// </summary>
        private void _GridColumns(RenderTreeBuilder __builder2)
        {
            if (IsShowSelectBox)
            {
                __builder2.OpenComponent<GridCheckboxColumn>(101);
                __builder2.AddAttribute(102, "SelectAll", true);
                // The checkbox column exists whenever IsShowSelectBox is set, but shows cells only
                // when IsShowSelectedColumn is also set. That is why CellColumn tests both flags.
                __builder2.AddAttribute(103, "Visible", (bool?)IsShowSelectedColumn);
                __builder2.AddAttribute(104, "CheckBoxOnlySelection", false);
                __builder2.AddAttribute(105, "Width", "40px");
                __builder2.AddAttribute(106, "OnCellRender", new Action<GridCellRenderEventArgs>(args => args.Class = "text-center"));
                __builder2.CloseComponent();
            }

            // Status dot column for BaseEntity rows. __IsUpdate is tested first, so a row flagged
            // both updated and new shows the update color. Rows of other types get an empty cell.
            if (UseEntityBadge)
            {
                __builder2.OpenComponent<GridColumn>(107);
                __builder2.AddAttribute(108, "Width", "32px");
                __builder2.AddAttribute(109, "OnCellRender", new Action<GridCellRenderEventArgs>(args => args.Class = "text-center"));
                __builder2.AddAttribute(110, "Template", new RenderFragment<object>(context => __builder3 =>
                {
                    if (context is BaseEntity entity)
                    {
                        if (entity.__IsUpdate)
                        {
                            __builder3.AddMarkupContent(111, "<span class=\"text-primary\">●</span>");
                        }
                        else if (entity.__IsNew)
                        {
                            __builder3.AddMarkupContent(112, "<span class=\"text-success\">●</span>");
                        }
                    }
                }));
                __builder2.CloseComponent();
            }

            // If any column has a ColumnGroup, every column goes through the grouped path.
            // Ungrouped columns then form their own runs with an empty or null header.
            bool hasColumnGroup = ColumnsSource != null && ColumnsSource.Any(x => !string.IsNullOrEmpty(x.ColumnGroup));
            if (hasColumnGroup)
            {
                var groups = new List<RsGridGroupHeader>();
                RsGridGroupHeader current = null;
                EntityFieldDetail prev = null;
                // Splits ColumnsSource into runs of equal ColumnGroup. For A(g1), B(g1), C(none),
                // D(g1) this gives three groups, [A,B], [C] and [D], because only adjacent columns
                // merge.
                foreach (var column in ColumnsSource)
                {
                    // The first column always opens a group, so current is set before any column
                    // is added.
                    if (prev == null)
                    {
                        current = new RsGridGroupHeader() { Header = column.ColumnGroup, Fix = column.Gc_Fix };
                        groups.Add(current);
                    }
                    else if (prev.ColumnGroup != column.ColumnGroup)
                    {
                        current = new RsGridGroupHeader() { Header = column.ColumnGroup };
                        groups.Add(current);
                    }
                    current?.Columns.Add(column);
                    prev = column;
                }

                string headerClass = "text-center";
                foreach (var group in groups)
                {
                    // A parent header is locked when any of its child columns is fixed, which
                    // keeps locked children under a locked parent.
                    bool locked = group.Columns.Any(x => x.Gc_Fix);
                    __builder2.OpenComponent<GridColumn>(141);
                    __builder2.AddAttribute(142, "Title", group.Header);
                    __builder2.AddAttribute(143, "Locked", locked);
                    __builder2.AddAttribute(144, "HeaderClass", headerClass);
                    // Children are rendered with isGroupChild true, which blanks the title of a
                    // templated RowGroupHeader and slightly changes the cell class string.
                    __builder2.AddAttribute(145, "Columns", new RenderFragment(__builder3 =>
                    {
                        foreach (var columnInfo in group.Columns)
                        {
                            RenderColumn(__builder3, columnInfo, true);
                        }
                    }));
                    __builder2.CloseComponent();
                }
            }

            // Without any ColumnGroup the data columns are emitted flat, in ColumnsSource order.
            if (!hasColumnGroup && ColumnsSource != null)
            {
                foreach (var columnInfo in ColumnsSource)
                {
                    RenderColumn(__builder2, columnInfo, false);
                }
            }
        }

        /// <summary>
        /// Emits one data or group-header column. Hidden columns produce nothing, which matches
        /// CellColumn's filter on rendered cells.
        /// </summary>
        private void RenderColumn(RenderTreeBuilder __builder2, EntityFieldDetail columnInfo, bool isGroupChild)
        {
            if (columnInfo.Gc_Hide) return;

            string width = columnInfo.Gc_Width == 0 ? "" : columnInfo.Gc_Width.ToString() + "px";
            // UseColumnName picks DisplayColumnName as the header text; otherwise ColumnName is
            // shown.
            string title = columnInfo.UseColumnName ? columnInfo.DisplayColumnName : columnInfo.ColumnName;

            ColumnTextAlign align = ColumnTextAlign.Left;
            if (columnInfo.Gc_Align == "Center")
            {
                align = ColumnTextAlign.Center;
            }
            else if (columnInfo.Gc_Align == "Right")
            {
                align = ColumnTextAlign.Right;
            }

            // Headers are always centered, and HeaderClass is appended after text-center.
            string headerClass = "text-center " + columnInfo.HeaderClass;
            // With Class "fw-bold" this gives "px-2 fw-bold" for a group child and "px-2  fw-bold"
            // otherwise. The extra space makes no difference to the CSS.
            string tdClass = (isGroupChild ? "px-2" : "px-2 ") + " " + columnInfo.Class;

            if (columnInfo.Gc_Group_Type == "RowGroupHeader")
            {
                // Without a custom template the default clickable group header from
                // _GroupHeaderTemplate is used.
                if (columnInfo.Template == null)
                {
                    __builder2.OpenComponent<GridColumn>(113);
                    __builder2.AddAttribute(114, "Field", columnInfo.FieldName);
                    __builder2.AddAttribute(115, "Title", "");
                    __builder2.AddAttribute(116, "Groupable", true);
                    __builder2.AddAttribute(117, "Visible", (bool?)false);
                    __builder2.AddAttribute(118, "GroupHeaderTemplate", new RenderFragment<GridGroupHeaderTemplateContext>(_GroupHeaderTemplate));
                    __builder2.CloseComponent();
                }
                else
                {
                    // Template is reinterpreted as a group-header fragment. The stored delegate
                    // must really be of that type, or the cast throws InvalidCastException while
                    // rendering.
                    var groupTemplate = (RenderFragment<GridGroupHeaderTemplateContext>)(object)columnInfo.Template;
                    __builder2.OpenComponent<GridColumn>(123);
                    __builder2.AddAttribute(124, "Field", columnInfo.FieldName);
                    __builder2.AddAttribute(125, "Title", isGroupChild ? "" : title);
                    __builder2.AddAttribute(126, "Groupable", true);
                    __builder2.AddAttribute(127, "Visible", (bool?)false);
                    __builder2.AddAttribute(128, "GroupHeaderTemplate", groupTemplate);
                    __builder2.CloseComponent();
                }
            }
            else
            {
                // hasSum is decided across all columns. If any one column sums, every column gets
                // a footer template, so the footer row appears and the other columns show SumText
                // or stay empty.
                bool hasSum = ColumnsSource.Any(x => x.SumFunctionType == "Sum");
                RenderFragment<object> template = columnInfo.Template ?? _Bind_ColumnTemplate(columnInfo, false);
                RenderFragment<FooterTemplateContext> footerTemplate = hasSum ? _Bind_ColumnFooterTemplate(columnInfo, false) : null;
                __builder2.OpenComponent<GridColumn>(129);
                __builder2.AddAttribute(130, "Template", template);
                __builder2.AddAttribute(131, "FooterTemplate", footerTemplate);
                __builder2.AddAttribute(132, "Field", columnInfo.FieldName);
                __builder2.AddAttribute(133, "HeaderClass", headerClass);
                __builder2.AddAttribute(134, "MinResizableWidth", (decimal)columnInfo.Gc_MinWidth);
                __builder2.AddAttribute(135, "MaxResizableWidth", (decimal)columnInfo.Gc_MaxWidth);
                __builder2.AddAttribute(136, "Locked", columnInfo.Gc_Fix);
                __builder2.AddAttribute(137, "Title", title);
                __builder2.AddAttribute(138, "TextAlign", (ColumnTextAlign?)align);
                // The cell class is set first and the parent's OnCellRender runs after it. The
                // parent can therefore replace or extend args.Class for each cell.
                __builder2.AddAttribute(139, "OnCellRender", new Action<GridCellRenderEventArgs>(args =>
                {
                    args.Class = tdClass;
                    OnCellRender?.Invoke(args, columnInfo);
                }));
                __builder2.AddAttribute(140, "Width", width);
                __builder2.CloseComponent();
            }
        }

        /// <summary>
        /// Declared as a parameter, but the reference capture in BuildRenderTree overwrites it on
        /// every render.
        /// </summary>
        [Parameter] public TelerikGrid<TItem> TGrid { get; set; }

        [Parameter] public RenderFragment<TItem> DetailTemplate { get; set; }
        [Parameter] public EventHandler<CellEditingArgs> OnCellEditing { get; set; }
        /// <summary>
        /// Starts with EditMode true, and an OnCellEditing subscriber may set it false for a given
        /// column and row. Only the Decimal template asks this, so it can make single numeric cells
        /// read-only.
        /// </summary>
        private bool IsCellEditing(EntityFieldDetail column, object item)
        {
            CellEditingArgs arg = new CellEditingArgs() { Column = column, RowItme = item, EditMode = true };
            if (OnCellEditing != null)
            {
                OnCellEditing?.Invoke(this, arg);
            }
            return arg.EditMode;
        }

        /// <summary>
        /// async void, so callers can't await it. It asks the script to scroll the grid down twice,
        /// each time after a 500 ms wait.
        /// </summary>
        public async void ScrollToDown()
        {
            await Task.Delay(500);
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsGrid.scrollToDown", this.GridName);
            await Task.Delay(500);
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsGrid.scrollToDown", this.GridName);
        }

        public async void ExpandAll()
        {
            // Does nothing unless expansion is enabled and a detail template exists.
            if (!IsExpand || DetailTemplate == null) return;
            // Snapshots the current rows. Rows added later are not in this expanded list.
            List<TItem> items = ItemsSource.ToList();
            // A new GridState carrying only ExpandedItems is pushed to the grid.
            GridState<TItem> desiredState = new GridState<TItem>()
            {
                ExpandedItems = items,
            };

            await this.TGrid.SetStateAsync(desiredState);
            await Task.Delay(0);
        }
        [Parameter] public Telerik.Blazor.GridFilterMode FilterMode { get; set; } = GridFilterMode.None;
        [Parameter] public bool IsCardStyle { get; set; } = true;
        [Parameter] public bool IsSortable { get; set; } = false;
        /// <summary>
        /// Zero means no height. See _GridHeight for how positive values become pixels or a
        /// percentage.
        /// </summary>
        [Parameter] public int GridHeight { get; set; } = 0;
        [Parameter] public RsGridStyle GridStyle { get; set; } = RsGridStyle.Minimal;
        [Parameter] public int GridWidth { get; set; } = 0;
        [Parameter] public bool IsPageable { get; set; } = true;
        [Parameter] public string GridName { get; set; } = "";

        /// <summary>
        /// Must be a mutable list: in Single mode OnSelectedChangedHandler clears it and adds the
        /// chosen row.
        /// </summary>
        [Parameter] public IList<TItem> SelectedItems { get; set; } = new List<TItem>();

        /// <summary>
        /// Drives the columns, templates, search filters, export and cell-index mapping.
        /// OnReadHandler, CellColumn and the search builders read it without a null check, so it
        /// should stay non-null.
        /// </summary>
        [Parameter] public List<EntityFieldDetail> ColumnsSource { get; set; } = new List<EntityFieldDetail>();
        [Parameter] public bool IsDetailMode { get; set; } = false;
        /// <summary>
        /// Rows per page when IsPageable is on.
        /// </summary>
        [Parameter] public int PageSize { get; set; } = 20;

        [Parameter] public bool IsShowSearchToolbar { get; set; } = true;

        [Parameter] public int RowHeight { get; set; } = 41;
        [Parameter] public GridScrollMode ScrollMode { get; set; } = GridScrollMode.Scrollable;

        /// <summary>
        /// No member here reads this flag. The toolbar button is governed by IsShowExportExcel.
        /// </summary>
        [Parameter] public bool IsUseExcelExport { get; set; } = false;
        [Parameter] public EventCallback<GridStateEventArgs<TItem>> OnStateInit { get; set; }
        [Parameter] public EventCallback<GridStateEventArgs<TItem>> OnStateChanged { get; set; }

        [Parameter] public EventCallback<GridGroupHeaderTemplateContext> OnGroupHeaderClick { get; set; }
        /// <summary>
        /// Raised after a typed editor writes a value. It carries the last RowIndex and ColIndex
        /// the script reported, the row object, the path and the new value.
        /// </summary>
        [Parameter] public EventCallback<RsGridEventArgs> OnCellValueChanged { get; set; }

        [Parameter] public EventCallback<IEnumerable<TItem>> OnSelectedItemChanged { get; set; }


        /// <summary>
        /// Raised, without awaiting, after OnRowDropHandler has moved a row inside ItemsSource.
        /// </summary>
        [Parameter] public EventCallback _OnDraggableChanged { get; set; }


        /// <summary>
        /// _SetItem invokes this without a null check, so it must be assigned before a search popup
        /// selection is applied.
        /// </summary>
        [Parameter] public Action AfterCloseSearchWindow { get; set; }

        /// <summary>
        /// Cascaded from the layout. OnKeyUp uses it to open the grid settings window and
        /// RsExportExcelFile uses it to show export errors.
        /// </summary>
        [CascadingParameter] private BaseLayout MainLayout { get; set; }


        /// <summary>
        /// Values above 100 are pixels and 1 to 100 are a percentage: 400 gives "400px", 80 gives
        /// "80%", 100 gives "100%". Zero or negative gives "", which also makes GridClass add
        /// grid-sticky.
        /// </summary>
        string _GridHeight
        {
            get
            {
                if(GridHeight > 100)
                {
                    return $"{GridHeight}px";
                }
                else if(GridHeight > 0)
                {
                    return $"{GridHeight}%";
                }
                else
                    return string.Empty;
            }
            // The empty setter makes assignments have no effect; the value always comes from
            // GridHeight.
            set { }
        }

        /// <summary>
        /// Any positive width is pixels, so 600 gives "600px". Unlike the height there is no
        /// percentage form.
        /// </summary>
        string _GridWidth
        {
            get
            {
                if (GridWidth > 0)
                {
                    return $"{GridWidth}px";
                }
                else 
                    return string.Empty;
            }
            set { }
        }


        /// <summary>
        /// The main switch for inline editors. Most templates also require Gc_ReadOnly to be false,
        /// but the INT and fallback numeric editors check only this flag.
        /// </summary>
        [Parameter] public bool EditMode { get; set; }
        [Parameter] public Action<decimal, string, object> StockChangeHandler_Event { get; set; }

        [Parameter]
        public Action UpdateHandler { get; set; }
        [Parameter]
        public Action<object> PopupOnChangeHandlers { get; set; }
        /// <summary>
        /// Displayed rows. Filter and OnRowDropHandler change this list in place, and footer sums
        /// and Excel export read all of it, so it must be a mutable list.
        /// </summary>
        [Parameter]
        public IList<TItem> ItemsSource { get; set; }
        /// <summary>
        /// Unfiltered rows. Filter copies ItemsSource into it on first use if the parent didn't
        /// provide it.
        /// </summary>
        [Parameter]
        public IList<TItem> OrgItemsSource { get; set; }
        [Parameter]
        public Action<string> ChangeItemCode { get; set; }
        [Parameter]
        public Action<TItem> OnRowClick { get; set; }
        [Parameter]
        public Action<TItem> OnRowDoubleClick { get; set; }
        [Parameter]
        public Action DeleteHander { get; set; }
        [Parameter]
        public EventCallback ChangeCellValue_Event { get; set; }

        [Parameter]
        public Action<object, object> OnClickofDetail { get; set; }

        /// <summary>
        /// OnRowClickHandler overwrites it on each row click, even though the parent can bind it.
        /// </summary>
        [Parameter]
        public TItem CurrentItem { get; set; }

        [Parameter] public bool IsShowSelectBox { get; set; } = false;
        [Parameter] public bool IsShowExportExcel { get; set; } = false;

        /// <summary>
        /// 컬럼의 첫번째가 선택버튼이 있음
        /// </summary>
        [Parameter] public bool IsShowSelectedColumn { get; set; } = false;
        /// <summary>
        /// Passed to the grid. In Single mode OnSelectedChangedHandler also mirrors the selection
        /// into SelectedItems.
        /// </summary>
        [Parameter] public GridSelectionMode SelectionMode { get; set; } = GridSelectionMode.None;

        private GridSelectionMode GridSelectMode { get; set; } = GridSelectionMode.Multiple;
        [Parameter] public bool RowDraggable { get; set; }
        [Parameter] public bool GLocked { get; set; }
        


        /// <summary>
        /// Adds a narrow leading column with a colored dot for new or updated BaseEntity rows.
        /// </summary>
        [Parameter] public bool UseEntityBadge { get; set; } = false;

        [Parameter] public bool UseKeyCursor { get; set; } = false;

        public bool SearchPopupVisible { get; set; } = false;

        /// <summary>
        /// Sent to the script in RsGrid.init. CellEditor mode turns on inline editors for the
        /// text-like column types.
        /// </summary>
        [Parameter] public RsGridModes Mode { get; set; }

        /// <summary>
        /// LinkedItemSource 미지정시 ApdService.MyApp.ItemMaster 에서 가져오고, 지정한 경우 연결된 목록만 사용함
        /// Link-ItemCode를 사용시 -> EntityFieldDetail 부분 참고 필요
        /// </summary>
        [Parameter] public List<ItemMaster> LinkItemSource { get; set; } = null;

        /// <summary>
        /// Set to true by LiniItemInit once a Link-ItemCode column is found or setup is forced.
        /// </summary>
        public bool UseLinkPopup { get; set; } = false;
        /// <summary>
        /// The filtered view that the lookup grid shows. It is cleared and refilled in place, so
        /// the bound grid keeps the same collection instance.
        /// </summary>
        private ObservableCollection<ItemMaster> _Grid2_ItemSource { get; set; } = new ObservableCollection<ItemMaster>();
        /// <summary>
        /// The full item list behind the lookup. Filtering only reads it; LiniItemInit refills it.
        /// </summary>
        private ObservableCollection<ItemMaster> _Grid2_OrgItemSource { get; set; } = new ObservableCollection<ItemMaster>();
        /// <summary>
        /// Holds at most the one item last clicked in the lookup grid.
        /// </summary>
        private ObservableCollection<ItemMaster> _Grid2_SelectedItem { get; set; } = new ObservableCollection<ItemMaster>();
        private List<EntityFieldDetail> _Grid2_ColumnsSource { get; set; } = new List<EntityFieldDetail>();
        /// <summary>
        /// Created once for each component instance, when its fields initialize.
        /// </summary>
        private Elvavo.RxEntityFramework.DbDac.BaseDac _Grid2_Dac { get; set; } = AppCommon.CreateDac();
        private TelerikGrid<ItemMaster> LnkTGrid { get; set; }
        private string _Grid2_Class { get; set; }
        /// <summary>
        /// Combines GridName, sticky handling and the style class. Table style with GridName "rs-a"
        /// and no height gives "rs-a grid-sticky rs-grid-no-scroll rs-grid rs-grid-style-table "
        /// followed by GridClass2.
        /// </summary>
        public string GridClass
        {
            get
            {
                string str_class = "rs-grid";


                if (GridStyle == RsGridStyle.Minimal)
                {
                    str_class += " rs-grid-style-minimal";
                }
                else if (GridStyle == RsGridStyle.Table)
                {
                    str_class += " rs-grid-style-table";
                }
                else if (GridStyle == RsGridStyle.Striped)
                {
                    str_class += " rs-grid-style-striped";
                }
                else if (GridStyle == RsGridStyle.SimpleBorder)
                {
                    str_class += " rs-grid-style-simpleborder"; //overflow 관련하여 Scroll이 문제가 됨
                }

                // The sticky class is used only when no height is set, since a set height gives
                // the grid its own scroll area.
                string str_grid_fix = string.IsNullOrEmpty(_GridHeight) ? "grid-sticky" : "";

                return $"{this.GridName} {str_grid_fix} rs-grid-no-scroll {str_class} {GridClass2}";
            }
        }

        [Parameter]
        public EventCallback<RsGridLinkItemChagnedEventArgs> OnLinkItemChanged { get; set; }
        /// <summary>
        /// Rendered cell index last reported by the script. CellColumn maps it back to a
        /// ColumnsSource entry.
        /// </summary>
        public int ColIndex { get; set; } = 0;
        /// <summary>
        /// Row index last reported by the script. The link handlers use it as an index into
        /// _OnRowRenderList, the rows of the current page.
        /// </summary>
        public int RowIndex { get; set; } = 0;

        /// <summary>
        /// The column of a rendered cell index: the detail, checkbox and badge cells come first, and
        /// hidden and RowGroupHeader columns render no cell.
        /// </summary>
        private EntityFieldDetail CellColumn(int cellIndex)
            => ColumnsSource.Where(x => !x.Gc_Hide && x.Gc_Group_Type != "RowGroupHeader")
                .ElementAt(cellIndex - (DetailTemplate != null ? 1 : 0) - (IsShowSelectBox && IsShowSelectedColumn ? 1 : 0) - (UseEntityBadge ? 1 : 0));



        /// <summary>
        /// GridCell를 선택하고 JS로 Javascript InterOP 통하여 콜백 됬을 때 호출됨.
        /// </summary>
        [JSInvokable("CurrentCellChagned")]
        public async void JS_CurrentCellChagned(int row_idx, int col_idx)
        {
            try 
            {
                // Task.Delay(0) completes at once, so the rest of the method runs synchronously.
                await Task.Delay(0);
                System.Diagnostics.Trace.WriteLine($"the user JS_CurrentCellChagned {row_idx}, {col_idx}");
                // Only stores the position. The edit and link handlers read these values later,
                // when they raise their events.
                this.RowIndex = row_idx;
                this.ColIndex= col_idx;

            }
            catch (Exception e)
            {
                throw e;
            }
            finally 
            {
                // Runs in finally, so a re-render happens even when the body throws.
                StateHasChanged(); 
            }
        }

        [JSInvokable("LinkDataInit")]
        public async Task JS_LinkDataInit(string word)
        {
            try
            {
                await Task.Delay(0);
                System.Diagnostics.Trace.WriteLine("the user JS_LinkDataInit");
                _LinkItemCode_Fileter(word);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                StateHasChanged();
            }
        }

        /// <summary>
        /// Gives the grid a generated unique name when none was supplied. This must run before the
        /// first render because the overlay id, GridClass and every script call use GridName.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await Task.Delay(0);
            if (string.IsNullOrEmpty(this.GridName))
            {
                this.GridName = "rs-" + shortid.ShortId.Generate();
            }

            // Built after GridName is final, so the popup's classes carry the same name.
            _Grid2_Class = GridName + "_2 rsgrid-no-header rsgrid-pop";

        }

        public void Refresh()
        {
        }

        /// <summary>
        /// The first-render work is: load the lookup data, start the browser script, then send
        /// minimum widths for columns that have no fixed width.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await Task.Delay(0);

                LiniItemInit();

                // Fire-and-forget. The two script calls inside are not awaited, so render
                // completion doesn't wait for the script setup.
                _ = Task.Run(async () =>
                {

                    // Lets the script call back into the JSInvokable methods CurrentCellChagned
                    // and LinkDataInit on this instance.
                    var dotNetReference = DotNetObjectReference.Create(this);

                    await Task.Delay(100);  //여기다 입력지연 줘야 JS_CurrentCellChagned Invoke 가능함.

                    // firstRender일 때 Grid의 JavaScript 초기화
                    JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsGrid.init", this.GridName, Mode, dotNetReference, "Change_Value");

                    JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsGrid.controlInit");
                });

                // cnt counts every ColumnsSource entry, including hidden and RowGroupHeader ones,
                // so the index sent is the column's position in ColumnsSource, not its rendered
                // position.
                int cnt = 0;
                if (ColumnsSource != null)
                {
                    foreach (var column in ColumnsSource)
                    {
                        // Only auto-width columns with a minimum get one; for example Gc_Width 0
                        // with Gc_MinWidth 80 sends "80px".
                        if (column.Gc_Width == 0 && column.Gc_MinWidth > 0)
                        {
                            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsGrid.setMinWidth", this.GridName, cnt, $"{column.Gc_MinWidth}px");
                        }

                        cnt++;
                    }
                }
            }
        }

        /// <summary>
        /// Runs when forced or when any column is a Link-ItemCode column. It sets up the two
        /// read-only lookup columns, ItemCode at 120px and ItemName auto-sized, and loads the item
        /// list.
        /// </summary>
        public void LiniItemInit(bool isforced = false)
        {
            if (isforced || (ColumnsSource != null && ColumnsSource.Any(x => x.Gc_Type == "Link-ItemCode")))
            {
                

                this.UseLinkPopup = true;

                this._Grid2_ColumnsSource.Clear();
                this._Grid2_ColumnsSource.Add(new EntityFieldDetail()
                {
                    ColumnName = "ItemCode",
                    FieldName = "ItemCode",
                    Gc_Type = "Text",
                    Gc_Width = 120,
                    Gc_ReadOnly = true,
                });

                this._Grid2_ColumnsSource.Add(new EntityFieldDetail()
                {
                    ColumnName = "ItemName",
                    FieldName = "ItemName",
                    Gc_Type = "Text",
                    Gc_Width = 0,
                    Gc_ReadOnly = true,
                });

                // A supplied LinkItemSource limits the lookup to those items; otherwise the full
                // list from AppMD.GetItemMaster() is used.
                var itemMasterList = this.LinkItemSource != null ? this.LinkItemSource : AppMD.GetItemMaster();
                _Grid2_OrgItemSource.Clear();
                this._Grid2_ItemSource.Clear();
                // Both collections get every item. At first the popup shows the whole list, while
                // the empty-word filter later shows only the first 100.
                foreach (var item in itemMasterList)
                {
                    _Grid2_OrgItemSource.Add(item);
                    _Grid2_ItemSource.Add(item);
                }

                // Re-renders so the lookup grid shows the new columns and data.
                this.StateHasChanged();

            }
        }

        /// <summary>
        /// Refilters the lookup list on each key in a Link-ItemCode cell and returns the text
        /// unchanged to the textbox.
        /// </summary>
        private async Task<string> _LinkItemCode_OnKeydown(JalveTec.RsComponent.RsTextBoxArgs e)
        {
            try
            {
                await Task.Delay(0);
                System.Console.WriteLine(" _LinkItemCode_OnChanged : " + e.Text);
                System.Diagnostics.Trace.WriteLine("user chagne _LinkItemCode_OnChanged");
                _LinkItemCode_Fileter(e.Text);

            }
            catch (Exception)
            {
                throw;
            }
            finally
            {

            }
            return e.Text;
        }

        /// <summary>
        /// Acts only when the link cell has been cleared. It then reports a link change with
        /// SelectedItem null for the current cell, so the parent can clear the linked item.
        /// </summary>
        private async Task<string> _LinkItemCode_OnChanged(JalveTec.RsComponent.RsTextBoxArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(e.Text))
                {
                    // RowIndex is relative to the current page held in _OnRowRenderList. An index
                    // outside it throws ArgumentOutOfRangeException, and the catch rethrows it.
                    var row_item = _OnRowRenderList[RowIndex];
                    var col = CellColumn(ColIndex);

                    if (OnLinkItemChanged.HasDelegate)
                    {
                        await OnLinkItemChanged.InvokeAsync(new RsGridLinkItemChagnedEventArgs()
                        {
                            ColIndex = ColIndex,
                            RowIndex = RowIndex,
                            RowItem = row_item,
                            SelectedItem = null,
                            Column = col
                        });
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {

            }
            return e.Text;
        }

        /// <summary>
        /// Rows of the page last served by OnReadHandler. They are stored only when a Link-ItemCode
        /// column exists, which is the case where the link handlers index into them.
        /// </summary>
        private List<TItem> _OnRowRenderList = new List<TItem>();

        /// <summary>
        /// Rebuilds the lookup view from the full list. For example "bolt" keeps items whose
        /// ItemName or ItemCode contains it, ignoring case, such as a name "Hex Bolt".
        /// </summary>
        private void _LinkItemCode_Fileter(string str)
        {
            try
            {
                this._Grid2_ItemSource.Clear();
                // Any non-empty word returns every match with no limit. Null fields are skipped
                // rather than treated as matches.
                if (!string.IsNullOrEmpty(str))
                {
                    var list = _Grid2_OrgItemSource.Where(x => (x.ItemName != null && x.ItemName.Contains(str, StringComparison.OrdinalIgnoreCase))
                    || (x.ItemCode != null && x.ItemCode.Contains(str, StringComparison.OrdinalIgnoreCase)));
                    foreach (var item in list)
                    {
                        _Grid2_ItemSource.Add(item);
                    }
                }
                else
                {
                    // An empty or null word shows only the first 100 items of the full list.
                    foreach (var item in _Grid2_OrgItemSource.Take(100))
                    {
                        _Grid2_ItemSource.Add(item);
                    }

                }
            }
            catch (Exception)
            {


            }

        }

        /// <summary>
        /// Applies the grid's request (page, sort, filters and the search filter) to the in-memory
        /// ItemsSource with Telerik's ToDataSourceResult.
        /// </summary>
        protected async Task OnReadHandler(GridReadEventArgs args)
        {
            try
            {
                DataSourceResult result = ItemsSource.ToDataSourceResult(args.Request);
                // With a link column the page is materialized into _OnRowRenderList, so a RowIndex
                // reported by the script can be mapped to its row object.
                if (ColumnsSource.Any(x=>x.Gc_Type == "Link-ItemCode"))
                {
                    await Task.Delay(0); 
                    args.Data = this._OnRowRenderList = result.Data.Cast<TItem>().ToList();
                    args.Total = result.Total;
                }
                else
                {
                    args.Data = result.Data;
                    args.Total = result.Total;
                }

                // Asks the script to set up cell controls again after each read. The call is not
                // awaited.
                JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsGrid.controlInit");
            }
            catch (Exception e)
            {
                // Errors are only written to the console. args.Data is then left unset for this
                // request.
                System.Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Applies a lookup pick: records the clicked item and reports it with the current cell so
        /// the parent can write it into the row.
        /// </summary>
        protected async Task _Grid2_OnRowClickHandler(Telerik.Blazor.Components.GridRowClickEventArgs e)
        {
            this._Grid2_SelectedItem.Clear();
            _Grid2_SelectedItem.Add(e.Item as ItemMaster);

            var item = e.Item as ItemMaster;
            // The indexer runs before the listener check, so RowIndex must be within ItemsSource
            // even when no OnLinkItemChanged is attached.
            var row_item = this.ItemsSource[RowIndex];
            var col = CellColumn(ColIndex);
            if (OnLinkItemChanged.HasDelegate)
            {


                // The event carries the row from the current page, not from the full ItemsSource.
                row_item = _OnRowRenderList[RowIndex];
                await OnLinkItemChanged.InvokeAsync(new RsGridLinkItemChagnedEventArgs()
                {
                    ColIndex = ColIndex,
                    RowIndex = RowIndex,
                    RowItem = row_item,
                    SelectedItem = item,
                    Column = col
                });
            }


            this.StateHasChanged();
        }

        private async Task OnStateInitHandler(GridStateEventArgs<TItem> item)
        {

            // Re-runs the script's control setup without awaiting it, then forwards the initial
            // state to the parent.
            JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsGrid.controlInit");
            if (OnStateInit.HasDelegate) await OnStateInit.InvokeAsync(item);
        }

        private async Task OnStateChangedHandler(GridStateEventArgs<TItem> item)
        {

            // Forwards every grid state change to the parent when it has a handler.
            if (OnStateChanged.HasDelegate) await OnStateChanged.InvokeAsync(item);
        }

        private async Task _OnGroupHeaderClick(GridGroupHeaderTemplateContext context)
        {

            if (OnGroupHeaderClick.HasDelegate)
            {
                await OnGroupHeaderClick.InvokeAsync(context);
            }
        }

        /// <summary>
        /// Writes the edited item code through the FieldName path, then raises OnCellValueChanged
        /// with the last reported cell position. It returns the same value it received.
        /// </summary>
        private async Task<object> OnValueChanged_ItemCode(object val, string path, object row_context)
        {
            try
            {
                Elvavo.RxControls.Data.Entity.EntityHelper.SetPropValue(row_context, path, val);
                if (OnCellValueChanged.HasDelegate)
                {
                    await OnCellValueChanged.InvokeAsync(new RsGridEventArgs()
                    {
                        ColIndex = ColIndex,
                        RowIndex = RowIndex,
                        RowItem = row_context,
                        PropertyName = path,
                        Value = val,
                    });
                }

            }
            catch(Exception ex)
            {
                // Failures are only printed. The finally block still re-renders so the cell shows
                // what the row now holds.
                Console.WriteLine(ex.Message);
            }
            finally
            {
                StateHasChanged();
            }
            return val;

        }

        /// <summary>
        /// Same sequence as the item-code handler; the combo box editors of ComboBox and LoginUser
        /// columns use it.
        /// </summary>
        private async Task<object> OnValueChanged_Code(object val, string path, object row_context)
        {
            try
            {
                Elvavo.RxControls.Data.Entity.EntityHelper.SetPropValue(row_context, path, val);
                if (OnCellValueChanged.HasDelegate)
                {
                    await OnCellValueChanged.InvokeAsync(new RsGridEventArgs()
                    {
                        ColIndex = ColIndex,
                        RowIndex = RowIndex,
                        RowItem = row_context,
                        PropertyName = path,
                        Value = val,
                    });
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                StateHasChanged();
            }
            return val;

        }

        /// <summary>
        /// Same sequence again, used by the "Item.ItemName" text editor.
        /// </summary>
        private async Task<object> OnValueChanged_Name(object val, string path, object row_context)
        {
            try
            {
                Elvavo.RxControls.Data.Entity.EntityHelper.SetPropValue(row_context, path, val);
                if (OnCellValueChanged.HasDelegate)
                {
                    await OnCellValueChanged.InvokeAsync(new RsGridEventArgs()
                    {
                        ColIndex = ColIndex,
                        RowIndex = RowIndex,
                        RowItem = row_context,
                        PropertyName = path,
                        Value = val,
                    });
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                StateHasChanged();
            }
            return val;

        }

        private void OnInputControlClick(TItem item)
        {

        }
        /// <summary>
        /// async void because the editors' ValueChanged lambdas call it without awaiting. The text
        /// is written as is through fieldnm, and the event uses fieldnm as PropertyName.
        /// </summary>
        private async void _StringValueChangedHandler(PropertyInfo propertyInfo, object context, string value, string fieldnm = "")
        {
            try
            {


                Elvavo.RxControls.Data.Entity.EntityHelper.SetPropValue(context, fieldnm, value);
                if (OnCellValueChanged.HasDelegate)
                {
                    await OnCellValueChanged.InvokeAsync(new RsGridEventArgs()
                    {
                        ColIndex = ColIndex,
                        RowIndex = RowIndex,
                        RowItem = context,
                        PropertyName = fieldnm,
                        Value = value,
                    });
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("_DecimalValueChangedHandler " + value + ", " + ex.Message);
            }

        }


        private async void _DecimalValueChangedHandler(PropertyInfo propertyInfo, object context, object value, string fieldnm = "")
        {
            try
            {

                // Convert.ToDecimal gives 0 for null. A string that doesn't parse under the
                // current culture throws FormatException, which lands in the catch, so no write
                // and no event happen.
                decimal val = Convert.ToDecimal(value);


                Elvavo.RxControls.Data.Entity.EntityHelper.SetPropValue(context, fieldnm, val);
                if (OnCellValueChanged.HasDelegate)
                {
                    await OnCellValueChanged.InvokeAsync(new RsGridEventArgs()
                    {
                        ColIndex = ColIndex,
                        RowIndex = RowIndex,
                        RowItem = context,
                        PropertyName = fieldnm,
                        Value = val,
                    });
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"_DecimalValueChangedHandler {value}, {ex.Message}");
            }
        }

        /// <summary>
        /// Writes through the fieldnm path, which is also the event's PropertyName.
        /// </summary>
        private async void _DateTimeValueChangedHandler(PropertyInfo propertyInfo, object context, object value, string fieldnm = "")
        {
            try
            {
                // Convert.ToDateTime gives DateTime.MinValue for null. The date inputs pass typed
                // DateTime values, so no parsing happens on that path.
                DateTime val =Convert.ToDateTime(value);
                Elvavo.RxControls.Data.Entity.EntityHelper.SetPropValue(context, fieldnm, val);
                if (OnCellValueChanged.HasDelegate)
                {
                    await OnCellValueChanged.InvokeAsync(new RsGridEventArgs()
                    {
                        ColIndex = ColIndex,
                        RowIndex = RowIndex,
                        RowItem = context,
                        PropertyName = fieldnm,
                        Value = val,
                    });
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"_DateTimeValueChangedHandler {value}, {ex.Message}");
            }
        }

        private async void _IntValueChangedHandler(PropertyInfo propertyInfo, object context, object value, string fieldnm = "")
        {
            try
            {
                // Convert.ToInt32 rounds half to even, so 2.5m becomes 2 and 3.5m becomes 4. The
                // INT editor sets Decimals to 0, so whole numbers are expected.
                int val = Convert.ToInt32(value);
                Elvavo.RxControls.Data.Entity.EntityHelper.SetPropValue(context, fieldnm, val);
                if (OnCellValueChanged.HasDelegate)
                {
                    await OnCellValueChanged.InvokeAsync(new RsGridEventArgs()
                    {
                        ColIndex = ColIndex,
                        RowIndex = RowIndex,
                        RowItem = context,
                        PropertyName = fieldnm,
                        Value = val,
                    });
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"_IntValueChangedHandler {value}, {ex.Message}");
            }
        }

        /// <summary>
        /// Skips input that ends in "." such as "12.", which is an unfinished number. Otherwise it
        /// parses and sets the property directly, without raising OnCellValueChanged.
        /// </summary>
        private void _DecimalValueChangedHandler(PropertyInfo propertyInfo, object context, string value)
        {
            System.Diagnostics.Trace.WriteLine("_DecimalValueChangedHandler " + value);
            // The value must be non-empty: Substring with a start of -1 throws
            // ArgumentOutOfRangeException.
            if (value.Substring(value.Length - 1, 1) == ".")
            {

            }
            else
            {
                decimal val;
                if (decimal.TryParse(value, out val))
                {
                    propertyInfo.SetValue(context, val);
                }
            }
        }

        /// <summary>
        /// The switch's value is written through the path, and no OnCellValueChanged is raised for
        /// boolean cells.
        /// </summary>
        private void _BooleanValueChangedHandler(PropertyInfo propertyInfo, object context, bool value, string fieldnm)
        {
            Elvavo.RxControls.Data.Entity.EntityHelper.SetPropValue(context, fieldnm, value);
        }

        private void OnCellFocus(FocusEventArgs e)
        {
            System.Console.WriteLine("OnCellFocus");
        }

        void KeyHandlerTb(KeyboardEventArgs e)
        {
            string args = "Textbox: " + e.Type + ", key: " + e.Key;
            System.Console.WriteLine(args);

            // Uses the physical key code, so both the main and numpad Enter keys produce "Enter"
            // or "NumpadEnter" differently. Only "Enter" opens the popup, and only when SearchWord
            // is not empty.
            if (e.Code == "Enter")
            {
                if (SearchWord != "")
                {
                    SearchPopupVisible = true;
                }

            }

        }

        void KeyHandlerTb_code(KeyboardEventArgs e)
        {
            string args = "Textbox: " + e.Type + ", key: " + e.Key;
            System.Console.WriteLine(args);

            // Same check as KeyHandlerTb, attached to the "Item.ItemCode" editor.
            if (e.Code == "Enter")
            {
                if (SearchWord != "")
                {
                    SearchPopupVisible = true;
                }

            }

        }

        void KeyHandlerNtb(KeyboardEventArgs e)
        {
            string args = "Numeric: " + e.Type + ", key: " + e.Key;
            System.Console.WriteLine(args);
        }
        public void hasFocus(FocusEventArgs args)
        {

        }
        public void hasFocus2(FocusEventArgs args)
        {

        }
        private void ShowDetail(GridRowClickEventArgs args)
        {

        }
        private void ItemCodeOnChangeHandler(object itemcode)
        {

        }
        /// <summary>
        /// Logs whether the click came from the keyboard (when Navigable) or the mouse, then
        /// records the row as CurrentItem and passes it to OnRowClick.
        /// </summary>
        private void OnRowClickHandler(GridRowClickEventArgs args)
        {
            var item = args.Item;

            if (args.EventArgs is KeyboardEventArgs eventArgs)
            {
                Console.WriteLine("The user clicked " + eventArgs.Key + " on row ...");

            }
            else if (args.EventArgs is MouseEventArgs mouseEventArgs)
            {
                Console.WriteLine($"The user clicked {mouseEventArgs.ClientX} {mouseEventArgs.ClientY} on row ...");
            }

            var row_data = (TItem)args.Item;
            this.CurrentItem = row_data;
            OnRowClick?.Invoke(row_data);
        }

        private void RowDoubleClickHandler(GridRowClickEventArgs args)
        {
            // Passes the double-clicked row to the parent's OnRowDoubleClick, if set.
            var row_data = (TItem)args.Item;
            OnRowDoubleClick?.Invoke(row_data);
        }

        public void DeleteRow()
        {
            // The parent's DeleteHander does the removal; this only invokes it.
            DeleteHander?.Invoke();
        }

        private async Task OnSelectedChangedHandler(IEnumerable<TItem> items)
        {
            await Task.Delay(0);
            var sel_item = items.FirstOrDefault();
            // In Single mode the chosen row replaces the contents of SelectedItems. An empty
            // selection leaves the list unchanged, and other modes don't touch it here.
            if (this.SelectionMode == GridSelectionMode.Single && sel_item != null && this.SelectedItems != null)
            {
                this.SelectedItems.Clear();
                this.SelectedItems.Add(sel_item);
            }

            if (OnSelectedItemChanged.HasDelegate)
            {
                // The parent receives the full selection the grid reported, in every mode.
                await OnSelectedItemChanged.InvokeAsync(items);
            }

        }

        private IEnumerable<ItemMaster> ItemMasterList { get; set; }

        /// <summary>
        /// 제품검색에서 선택된 이벤트
        /// </summary>
        /// <param name="val"></param>
        private void PopupOnChangeHandler(object val)
        {
            // Passes the chosen product on to the parent's PopupOnChangeHandlers, if set.
            PopupOnChangeHandlers?.Invoke(val);
        }
        /// <summary>
        /// Finds the ItemMaster whose ItemCode equals the value's string form and returns if there
        /// is none.
        /// </summary>
        private void OnValueChanged_ItemCode2(object val, List<string> columnz, object row_context)
        {
            string item_code = Convert.ToString(val);
            var vModel = AppMD.ItemMasters.Where(x => x.ItemCode == item_code).FirstOrDefault();
            int cnt = 0;

            if (vModel == null) return;

            vModel = vModel ?? new ItemMaster();

            PropertyInfo propertyInfo = null;
            object target = row_context;
            if (vModel != null)
            {
                // Walks the property path on the row. For ["Item","ItemCode"] the first step
                // already matches the stop condition, so row.Item is replaced by the found
                // ItemMaster.
                foreach (string str in columnz)
                {
                    cnt++;
                    propertyInfo = target.GetType().GetProperty(str);
                    if (cnt == columnz.Count - 1)
                    {
                        propertyInfo.SetValue(target, vModel);
                        break;
                    }
                    target = propertyInfo.GetValue(target);
                }
            }
        }

        private List<string> sColumnz { get; set; }
        private object sContext { get; set; }
        /// <summary>
        /// async void. After 500 ms it applies the chosen model to the remembered path and row,
        /// closes the popup, clears SearchWord, calls AfterCloseSearchWindow and re-renders.
        /// </summary>
        public async void _SetItem(object model)
        {
            await Task.Delay(500);
            OnValueChanged_ItemCode2(model, sColumnz, sContext);
            this.SearchPopupVisible = false;
            this.SearchWord = "";

            AfterCloseSearchWindow.Invoke();

            StateHasChanged();
        }

        public void ClosePopup()
        {
            SearchPopupVisible = false;
            this.SearchWord = "";
            // Passing 0 makes the lookup search for item code "0". When nothing has that code the
            // row is left unchanged.
            OnValueChanged_ItemCode2(0, sColumnz, sContext);
            StateHasChanged();
        }

        public void Detail(object obj, object fieldname)
        {
            // OnClickofDetail is called without a null check, so it must be assigned whenever
            // IsDetailMode is on.
            if (this.IsDetailMode)
            {
                this.OnClickofDetail.Invoke(obj, fieldname);
            }
        }

        [Parameter] public Action<GridCellRenderEventArgs, EntityFieldDetail> OnCellRender { get; set; }
        /// <summary>
        /// Table style adds a row border class. The class is set before the parent's OnRowRender,
        /// so the parent can replace it.
        /// </summary>
        private void OnRowRenderHandler(GridRowRenderEventArgs args)
        {
            string str_class = "";



            if (GridStyle == RsGridStyle.Table)
            {
                str_class += "rsrow-border";
            }
            args.Class = str_class;
            OnRowRender?.Invoke(args);

            // With expansion on, each rendered row is added, if missing, to ExpandedItems of the
            // state object that GetState returns.
            if (IsExpand && DetailTemplate != null)
            {
                var state = this.TGrid.GetState();
                var item = (TItem)args.Item;
                if (!state.ExpandedItems.Contains(item))
                {
                    state.ExpandedItems.Add(item);
                }
            }

        }
        [Parameter] public Action<GridRowRenderEventArgs> OnRowRender { get; set; }

        private void OnPageChangedHandler(int pageIdx)
        {
            // Re-runs the script's control setup after a page change, without awaiting it.
            JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsGrid.controlInit");
        }

        /// <summary>
        /// One condition for Filter. Filed is the property path and Value the operand, and
        /// FilterType picks the comparison.
        /// </summary>
        public class RsGridFilter
        {
            public string Filed { get; set; }
            public object Value { get; set; }
            public Type FieldType { get; set; }

            public FilterTypes FilterType { get; set; }
        }
        public void AddFilter(RsGridFilter item)
        {
            // Filters accumulate until _OnDataSearch clears them.
            Filters.Add(item);
        }

        private List<RsGridFilter> Filters = new List<RsGridFilter>();
        /// <summary>
        /// Rebuilds ItemsSource in place from OrgItemsSource. A row is kept when one of the filters
        /// matches, so the filters are combined with OR.
        /// </summary>
        public void Filter()
        {
            if (this.OrgItemsSource == null)
            {
                // The first call snapshots the current rows so later calls can restore or refilter
                // them.
                OrgItemsSource = this.ItemsSource.ToList();
            }
            ItemsSource.Clear();
            if (Filters.Count > 0)
            {
                foreach (var vModel in this.OrgItemsSource)
                {
                    foreach (var item in Filters)
                    {
                        var propValue = EntityHelper.GetPropValue(vModel, item.Filed);

                        // A null property value skips that filter for the row; it counts neither
                        // as a match nor as a reject.
                        if (propValue == null) continue;

                        if (item.FilterType == FilterTypes.Contains)
                        {

                            string val = Convert.ToString(propValue);

                            // Value must be a string for Contains filters. For example "ab"
                            // matches "xAbc", ignoring case, and the row is added once before
                            // break.
                            if (val.Contains((string)item.Value, StringComparison.OrdinalIgnoreCase))
                            {
                                this.ItemsSource.Add(vModel);
                                break;
                            }

                        }
                        else if (item.FilterType == FilterTypes.Great)
                        {
                            // Only boxed numeric values are compared. With Value 10, a row whose
                            // property is 15 is added and one with 10 is not.
                            if (IsNumber(propValue))
                            {
                                var rowValue = Convert.ToDouble(propValue);
                                var filterValue = Convert.ToDouble(item.Value);
                                if (rowValue > filterValue)
                                    this.ItemsSource.Add(vModel);
                            }

                        }


                    }
                }
            }
            else
            {
                // With no filters every original row is restored.
                this.ItemsSource.AddRange(this.OrgItemsSource);
            }
        }

        public void FilterClear()
        {
        }

        public async Task Autofit()
        {
            // Fits every column to its content. TGrid must exist, so the grid must have rendered
            // first.
            await this.TGrid.AutoFitAllColumnsAsync();
        }


        /// <summary>
        /// Raw search text, updated on every input event and read by the debounce worker.
        /// </summary>
        public string FilterWord { get; set; }
        /// <summary>
        /// Debounce deadline. OnDataSearch moves it 0.2 s ahead on each key, and the worker waits
        /// until it passes.
        /// </summary>
        public DateTime SearchTime { get; set; }
        /// <summary>
        /// True while a debounce worker loop runs. Further keys then only move the deadline.
        /// </summary>
        public bool IsBusyWorker { get; set; } = false;

        public string DisplayFilterWord { get; set; }

        /// <summary>
        /// Trims the word, builds the OR filter over the string columns and sets it as the grid's
        /// SearchFilter in a new state object.
        /// </summary>
        private async Task TGridSearch()
        {
            string word = FilterWord?.Trim();

            var filter = CreateSearchFilter(word);
            if (this.TGrid != null)
            {
                // The call comes from a Task.Run thread, so the state change and re-render are
                // routed through the component's dispatcher.
                await this.InvokeAsync(async () =>
                {
                    GridState<TItem> currState = new GridState<TItem>();
                    currState.SearchFilter = filter;
                    await TGrid?.SetStateAsync(currState);
                    this.StateHasChanged();
                });
            }
        }

        private IFilterDescriptor CreateSearchFilter(string searchValue)
        {
            // when implementing grid search, you need to create the composite filter descriptor and set the operator to "Or"
            // in order to ensure the filter result will show rows that match any of the searchable fields
            var compositeFilter = new CompositeFilterDescriptor
            {
                LogicalOperator = FilterCompositionLogicalOperator.Or
            };

            // Only columns whose FieldType is exactly "System.String" join. With string ItemCode
            // and ItemName and a decimal Qty, the result is ItemCode contains w OR ItemName
            // contains w.
            foreach (var column in this.ColumnsSource)
            {
                var fieldName = column.FieldName;
                if (string.IsNullOrEmpty(fieldName))
                {
                    continue; //no point in filtering a column that doesn't reference a data field
                }

                if (column.FieldType == "System.String")
                {
                    var containsFilter = new FilterDescriptor(fieldName, FilterOperator.Contains, searchValue);
                    containsFilter.MemberType = typeof(string); // also need to set this for an internal check in the filter logic

                    compositeFilter.FilterDescriptors.Add(containsFilter);
                }
            }

            // With no string columns the composite filter has no parts.
            return compositeFilter;
        }

        public bool IsNumber(object value)
        {
            // True only for boxed built-in numeric types. A boxed int? counts as int, but the
            // string "12" is false.
            return value is sbyte
                    || value is byte
                    || value is short
                    || value is ushort
                    || value is int
                    || value is uint
                    || value is long
                    || value is ulong
                    || value is float
                    || value is double
                    || value is decimal;
        }
        /// <summary>
        /// Debounced search. Each key pushes the deadline 0.2 s ahead, and one worker loop waits in
        /// 50 ms steps until the typing stops, then searches once (again if keys came meanwhile).
        /// </summary>
        private async void OnDataSearch(KeyboardEventArgs e)
        {
            await Task.Delay(0);
            // While a worker is running, a key only pushes the deadline, so no second worker
            // starts.
            if (this.IsBusyWorker)
            {
                this.SearchTime = DateTime.Now.AddSeconds(0.2);
            }
            else
            {
                this.IsBusyWorker = true;
                // The deadline is set before the worker starts, so its first wait already covers
                // this key.
                this.SearchTime = DateTime.Now.AddSeconds(0.2);

                _ = Task.Run(async () =>
                {
                    try
                    {
                        DateTime searched;
                        do
                        {
                            // Keys at 0 s and 0.15 s give a deadline of 0.35 s. The loop wakes in
                            // 50 ms steps, so it searches once, at about 0.35 to 0.40 s.
                            while (DateTime.Now < this.SearchTime)
                            {
                                await Task.Delay(50);
                            }

                            // Remembers which deadline this search answered. If a key moved it
                            // during the search, the outer loop waits and searches again.
                            searched = this.SearchTime;
                            await TGridSearch();
                        } while (searched != this.SearchTime);
                    }
                    finally
                    {
                        // Runs in finally, so a failed search still frees the next key to start a
                        // new worker.
                        IsBusyWorker = false;
                    }
                });

            }
        }

        /// <summary>
        /// Flips the sort direction of the first group: Ascending becomes Descending, anything else
        /// becomes Ascending. At least one group descriptor must exist, or FirstOrDefault returns
        /// null and the access throws.
        /// </summary>
        public async Task SortGroup()
        {
            GridState<TItem> currState = this.TGrid.GetState();
            var SortDirection = currState.GroupDescriptors.FirstOrDefault().SortDirection;

            if (SortDirection == ListSortDirection.Ascending)
            {
                SortDirection = ListSortDirection.Descending;
            }
            else
            {
                SortDirection = ListSortDirection.Ascending;
            }

            currState.GroupDescriptors.FirstOrDefault().SortDirection = SortDirection;
            // The edited state is pushed back so the grid re-sorts its groups.
            await this.TGrid.SetStateAsync(currState);
        }


        /// <summary>
        /// List-based search: it turns FilterWord into Contains filters on every column of a known
        /// type, then runs Filter.
        /// </summary>
        private void _OnDataSearch()
        {
            try
            {

                Filters.Clear();
                string _word = FilterWord?.Trim();
                // An unchanged word returns at once. The finally block still runs, so controlInit
                // is called even then.
                if (_word == _lastWord) return;

                _lastWord = _word;

                // An empty word adds no filters, so Filter restores every original row.
                if (!string.IsNullOrEmpty(_word))
                {
                    foreach (var column in ColumnsSource)
                    {
                        Type type;
                        // Maps the stored type name to a Type. Names not listed, such as
                        // "System.Double", fall to default and are skipped.
                        switch (column.FieldType)
                        {
                            case "System.DateTime":
                                type = typeof(DateTime);
                                break;
                            case "System.Int32":
                                type = typeof(Int32);
                                break;
                            case "System.Nullable`1[System.DateTime]":
                                type = typeof(DateTime?);
                                break;
                            case "System.Nullable`1[System.Decimal]":
                                type = typeof(decimal?);
                                break;
                            case "System.String":
                                type = typeof(string);
                                break;
                            case "System.Boolean":
                                type = typeof(bool);
                                break;
                            case "System.Nullable`1[System.Boolean]":
                                type = typeof(bool?);
                                break;
                            case "System.Int64":
                                type = typeof(long);
                                break;
                            case "System.Nullable`1[System.Int32]":
                                type = typeof(int?);
                                break;
                            case "System.Decimal":
                                type = typeof(decimal);
                                break;
                            default:
                                // Inside the switch, continue applies to the foreach, so the
                                // column gets no filter.
                                continue;

                        }

                        // Every filter uses the same word with Contains, so a row matches when any
                        // typed column's text contains it.
                        this.AddFilter(new RsGridFilter() { Filed = column.FieldName, FieldType = type, FilterType = FilterTypes.Contains, Value = _word });

                    }

                }
                Filter();

            }
            catch (Exception e)
            {
                System.Console.WriteLine("OnDataSearch, " + e.Message);
            }
            finally
            {
                JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsGrid.controlInit");
            }

        }

        /// <summary>
        /// Starts as null. Before any typing FilterWord is also null, so a first call returns early
        /// without filtering.
        /// </summary>
        private string _lastWord = null;

        public void FilterSourceClear()
        {
        }

        /// <summary>
        /// Moves the dragged row inside ItemsSource. Removing first makes the destination index
        /// refer to the shortened list.
        /// </summary>
        private void OnRowDropHandler(GridRowDropEventArgs<TItem> args)
        {

            ItemsSource.Remove(args.Item);

            // From [A,B,C,D], dropping A after C removes A to give [B,C,D]. C is at 1, After makes
            // it 2, and the insert gives [B,C,A,D].
            var insertIndex = ItemsSource.IndexOf(args.DestinationItem);
            if (args.DropPosition == GridRowDropPosition.After)
            {
                insertIndex++;
            }
            ItemsSource.Insert(insertIndex, args.Item);

            if (this._OnDraggableChanged.HasDelegate)
            {
                // The parent is notified without awaiting, after the list has already changed.
                this._OnDraggableChanged.InvokeAsync();
            }

        }


        /// <summary>
        /// Default true. Together with a DetailTemplate it turns on ExpandAll and the expansion
        /// done as rows render.
        /// </summary>
        [Parameter] public bool IsExpand { get; set; } = true;


        [Inject] private JalveTec.Services.AppDataService AppDataSvc { get; set; } = null;
        [Inject] private IBlazorDownloadFileService DownFileService { get; set; } = null;
        /// <summary>
        /// All script calls in this class go through this runtime's TryInvokeVoidAsync, passing the
        /// login info first.
        /// </summary>
        [Inject] private JalveTec.Common.Services.CommonJSRuntime JS { get; set; } = null;
        [Inject] private NavigationManager NavManager { get; set; } = null;
        [Inject] private IKTTheme KTTheme { get; set; } = null;
        /// <summary>
        /// Read by _GridExport for the grid's own Excel export.
        /// </summary>
        bool ExportAllPages { get; set; } = true; //Export All Pages

        private void OnKeyUp(KeyboardEventArgs e)
        {
            // Ctrl+F12 opens the grid settings window for this grid.
            if (e.CtrlKey && e.Code == "F12")
            {
                // ItemsSource is declared as IList<TItem>, so its first generic argument is TItem,
                // the row type.
                var _type = EntityHelper.GetProp(this, "ItemsSource").PropertyType.GenericTypeArguments.First();

                var Name = _type.Name;
                var FullName = _type.FullName;

                // Only columns without a custom Template are offered. When any column has a
                // non-zero EmID, the first such EmID is passed too.
                if (this.ColumnsSource.Any(x => x.EmID != 0))
                    this.MainLayout.ShowGridSettingWnd(_type, GridName, ColumnsSource.Where(x => x.Template == null).ToList(), ColumnsSource.Where(x => x.EmID != 0).Select(x => x.EmID).FirstOrDefault());
                else
                    this.MainLayout.ShowGridSettingWnd(_type, GridName, ColumnsSource.Where(x => x.Template == null).ToList());
                
            }
        }

        public async Task ExportExcel(string file_name = "")
        {
            // Exports every row in ItemsSource, not only the current page or the filtered grid
            // view.
            await RsExportExcelFile(ColumnsSource, ItemsSource, file_name);
        }



        public async Task ReBind()
        {
        }

        /// <summary>
        /// Builds one DataTable column for each visible field, fills one row for each item, writes
        /// an xlsx with MiniExcel and downloads it.
        /// </summary>
        public async Task RsExportExcelFile(List<EntityFieldDetail> fields, IList<TItem> items, string file_name = "")
        {
            try
            {
                DataTable dt = new DataTable();

                var columnz = new List<EntityFieldDetail>();
                var colNames = new List<string>();
                foreach (var columnInfo in fields)
                {
                    if (columnInfo.Gc_Hide) continue;
                    var new_name = "";
                    string group = columnInfo.ColumnGroup;
                    string col_name = columnInfo.UseColumnName ? columnInfo.DisplayColumnName : columnInfo.ColumnName;

                    // A grouped column is named "group name". Grouped "Qty" under "Plan" becomes
                    // "Plan Qty".
                    if (Elvavo.RxControls.Data.Entity.StringExtensions.IsNullOrEmpty(group))
                        new_name = col_name;
                    else
                        new_name = $"{group} {col_name}";
                    string base_name = new_name;
                    var idx = 1;
                    // FindType finds only types that assemblies list by name. Closed generics such
                    // as "System.Nullable`1[System.Decimal]" are not found and go through the
                    // fallbacks below.
                    var dt_type = columnInfo.FieldType != null ? FindType(columnInfo.FieldType) : null;
                    if (dt_type == null)
                    {
                        // Gc_Type "decimal" in any case forces a decimal column and also sets
                        // FieldType on the caller's column object.
                        if(columnInfo.Gc_Type.ToLower() == "decimal")
                        {
                            dt_type = typeof(decimal);
                            columnInfo.FieldType = "System.Decimal";
                        }
                        else if (columnInfo.FieldType == null)
                        {
                            dt_type = typeof(string);
                        }
                        else if (columnInfo.FieldType.Contains("System.Decimal"))
                        {
                            dt_type = typeof(decimal);
                        }
                        else if (columnInfo.FieldType.Contains("System.Nullable"))
                        {
                            if (columnInfo.FieldType.Contains("System.Decimal"))
                            {
                                dt_type = typeof(decimal);
                            }
                            else
                            {
                                // A DataTable column cannot be Nullable<T>, so it takes T (int? gives int).
                                dt_type = Nullable.GetUnderlyingType(Type.GetType(columnInfo.FieldType) ?? typeof(object)) ?? typeof(string);
                            }
                        }
                        else
                        {
                            dt_type = typeof(string);
                        }
                    }

                    // DateTime columns are always text, because their cells are written as
                    // "yyyy-MM-dd HH:mm:ss" strings.
                    if (columnInfo.FieldType != null && columnInfo.FieldType.Contains("System.DateTime"))
                    {
                        dt_type = typeof(string);
                    }
                    // Duplicate names get a suffix. Two "Qty" columns become "Qty" and "Qty_1",
                    // and a third becomes "Qty_2".
                    while (colNames.Any(it => it == new_name))
                    {
                        new_name = $"{base_name}_{idx}";
                        idx += 1;
                    }
                    dt.Columns.Add(new_name, dt_type);
                    // columnz keeps the same order as the DataTable columns, so the index j below
                    // matches column to field.
                    columnz.Add(columnInfo);
                    colNames.Add(new_name);
                }



                foreach (var _data in items)
                {
                    int j = 0;
                    DataRow row = dt.NewRow();
                    foreach (var columnInfo in columnz)
                    {
                        var value = Elvavo.RxControls.Data.Entity.EntityHelper.GetPropValue(_data, columnInfo.FieldName);
                        // Code-bound columns show the code's CodeName instead of the stored code
                        // when a code item is found.
                        if (columnInfo.Gc_Code_IsCodeBind)
                        {
                            string str_value = value as string;
                            string str_group_code = columnInfo.Gc_Code_Value;
                            var codeitem = AppCommon.GetCodeItem(str_group_code, str_value, "1000", "10", true, false);
                            if (codeitem != null)
                            {
                                value = codeitem.CodeName;
                            }
                        }

                        // Numbers are copied as they are. A null value is skipped, which leaves
                        // the cell as DBNull.
                        if (Elvavo.RxControls.Data.Entity.StringExtensions.IsNumber(value))
                        {
                            if (value != null)
                            {
                                row[j] = value;
                            }

                        }
                        else if (columnInfo.FieldType == null)
                        {
                            if (value != null)
                            {
                                row[j] = value;
                            }
                        }
                        else
                        {
                            if (columnInfo.FieldType.Contains("System.DateTime"))
                            {
                                // A DateTime becomes text. 14:05:09 on a day is written as that
                                // day's yyyy-MM-dd followed by "14:05:09".
                                if (value != null && value is DateTime)
                                {
                                    DateTime dtval = (DateTime)value;
                                    row[j] = dtval.ToString("yyyy-MM-dd HH:mm:ss");
                                }
                                else
                                {
                                    row[j] = value;
                                }

                            }
                            else
                            {
                                if (value != null)
                                {
                                    row[j] = value;
                                }
                            }
                        }

                        j++;
                    }

                    dt.Rows.Add(row);
                }

                using (var stream = new MemoryStream())
                {
                    // Writes the table as an xlsx into memory, with the column names as the header
                    // row.
                    MiniExcel.SaveAs(stream, dt, true);

                    byte[] byteArray = stream.ToArray();
                    // Without a name the file is excel_export_ followed by the tick count. With a
                    // name, today's yyyyMMdd is appended. Either way the name ends in .xlsx.
                    string file_nm = (file_name == "" ? "excel_export_" + DateTime.Now.Ticks.ToString() : file_name + "_" + DateTime.Now.ToString("yyyyMMdd")) + ".xlsx";
                    // The standard MIME type for xlsx files.
                    string ContentType = @"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    var down_result = await this.DownFileService.DownloadFile(file_nm, byteArray, ContentType);
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown through the layout's error display; nothing is downloaded.
                this.MainLayout.ShowError(ex);
            }
        }

        /// <summary>
        /// Searches every loaded non-dynamic assembly for an exact FullName match. It runs once for
        /// each exported column that has a FieldType.
        /// </summary>
        private Type FindType(string fullName)
        {
            Type result;
            try
            {

                result = (from a in AppDomain.CurrentDomain.GetAssemblies()
                          where !a.IsDynamic
                          from t in a.GetTypes()
                          where t != null && t.FullName.Equals(fullName)
                          select t).FirstOrDefault<Type>();
            }
            catch (Exception)
            {
                // If enumerating types throws, for example on a type that fails to load, the whole
                // search gives null and the caller's fallbacks decide.
                result = null;
            }
            return result;
        }

        /// <summary>
        /// 로트재고를 한줄만 표현할 때 사용하는 템플릿
        /// </summary>
        public RenderFragment<Object> ItemMasterSingleRow(Action<object> onClick = null, bool isOut = true, Action<object, bool> onCheckClick = null, string opt = "chk ", bool isCheck = true, bool isStockshow = true) => (context) => __builder => BuildItemMasterSingleRow(__builder, context, onClick, isOut, onCheckClick, opt, isCheck, isStockshow);
        /// <summary>
        /// Renders one item as a row: checkbox, picture, name, badges, then one quantity block
        /// chosen by opt and isOut, followed by the stock summaries. context must be an ItemMaster;
        /// otherwise item stays null and the first member access throws.
        /// </summary>
        void BuildItemMasterSingleRow(RenderTreeBuilder __builder, object context, Action<object> onClick = null, bool isOut = true, Action<object, bool> onCheckClick = null, string opt = "chk ", bool isCheck = true, bool isStockshow = true)
        {
            ItemMaster item = null;
            if (context is ItemMaster)
            {
                item = context as ItemMaster;
            }

            string highligh_css = item.IsSelectedItem ? "bg-light-dark" : "";

            bool isChecked = item.IsSelectedItem ? true : false;

            string img_html = string.Empty;
            // With isOut, TempQty 5 is shown as -5 in the danger color; otherwise it is +5 in the
            // primary color.
            decimal _tempQty = 0 - item.TempQty;
            if (isOut)
            {
                _tempQty = 0 - item.TempQty;
            }
            else
            {
                _tempQty = 0 + item.TempQty;
            }

            if (item.TagImage != null && !string.IsNullOrEmpty(item.TagImage.TagContents))
            {
                img_html = item.TagImage.TagContents;
            }

            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", $"d-flex py-4 ps-2 pe-4 m-n3 align-items-center no-selection {highligh_css}");
            // Clicking anywhere on the row passes the item to onClick, if given.
            __builder.AddAttribute(2, "onclick", EventCallback.Factory.Create(this, () =>
            {
                onClick?.Invoke(item);
            }));
            if (isCheck)
            {
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "ms-3");
                // The wrapper stops click propagation in the browser, so toggling the checkbox
                // doesn't also fire the row's onClick.
                __builder.AddAttribute(5, "onclick", "(() =>  (window.event.stopPropagation()))()");

                __builder.OpenComponent<Telerik.Blazor.Components.Common.Editors.TelerikBooleanCheckBox>(6);
                __builder.AddAttribute(7, "Value", isChecked);
                // Passes isChecked as captured at render, which is the state before the toggle,
                // not the new one.
                __builder.AddAttribute(10, "OnChange", EventCallback.Factory.Create<object>(this, () =>
                {
                    onCheckClick?.Invoke(item, isChecked);
                }));
                __builder.AddAttribute(11, "Enabled", true);

                __builder.CloseComponent();

                __builder.CloseElement();
            }
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "ms-1 me-3");
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "class", "symbol rounded w-50px h-50px bg-light");
            
            if (!string.IsNullOrEmpty(img_html))
            {
                __builder.OpenElement(16, "img");
                __builder.AddAttribute(17, "class", "p-2");
                // The picture is shown as a JPEG data URL built from the base64 TagContents.
                __builder.AddAttribute(18, "src", $"data:image/jpg;base64,{item.TagImage.TagContents}");
                __builder.AddAttribute(19, "alt", "ItemPicture");
                __builder.CloseElement();
            }
            else
            {
                __builder.AddMarkupContent(20, @"<span class=""p-2""></span>");
            }
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(210, "div");
            __builder.AddAttribute(211, "class", "flex-fill");
            __builder.OpenElement(212, "div");
            __builder.AddAttribute(213, "class", "d-flex flex-column");
            __builder.OpenElement(214, "div");
            __builder.OpenElement(215, "span");
            __builder.AddAttribute(216, "class", "text-dark f-ns-bold");
            __builder.AddContent(217, item.ItemName);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(218, "div");
            __builder.AddAttribute(219, "class", "fw-semibold fs-7");

            // opt is tested by substring. The default "chk " contains no flag, so only isOut
            // decides the quantity block.
            if (opt.Contains("PrPrice"))
            {
                __builder.OpenElement(24, "span");
                __builder.AddMarkupContent(25, "판매가: ");
                // Price uses "#,0.#", so 1234.56 shows as "1,234.6".
                __builder.AddContent(26, $"{item.ItemSePrice:#,0.#}");
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.OpenElement(220, "div");
            __builder.AddAttribute(221, "class", "f-ns-bold w-f-12 text-secondary");
            __builder.OpenElement(222, "span");
            __builder.AddAttribute(223, "class", "badge text-bg-primary w-f-10 f-ns-normal opacity-75");
            __builder.AddContent(224, item.ItemCode);
            __builder.CloseElement();
            __builder.OpenElement(225, "span");
            __builder.AddAttribute(226, "class", "badge text-bg-secondary w-f-10 f-ns-normal opacity-75");
            __builder.AddContent(227, item.ItemAttr04Item.CodeName);
            __builder.CloseElement();
            __builder.OpenElement(228, "span");
            __builder.AddAttribute(229, "class", "badge text-bg-secondary w-f-10 f-ns-normal opacity-75");
            __builder.AddContent(230, item.ItemSpec);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();

            if (opt.Contains("TempDiffQty"))
            {
                // A negative difference is shown in the danger color and a zero or positive one in
                // the primary color.
                string _color = item.TempDiffQty < 0 ? "text-danger" : "text-primary";
                string _sign = item.TempDiffQty < 0 ? "-" : "+";
                __builder.OpenElement(34, "div");
                __builder.AddAttribute(35, "class", $"text-end fs-6 w-80px {_color}");
                __builder.OpenElement(36, "span");
                __builder.AddContent(37, $"{item.TempDiffQty:#,0.#}");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (opt.Contains("outqty"))
            {
                //작업지시 수량 보여줌
                __builder.OpenElement(38, "div");
                __builder.AddAttribute(39, "class", "text-end  fs-6 w-150px pe-3");
                __builder.AddMarkupContent(40, @"<div class=""d-flex justify-content-between w-150px""><div class=""d-flex w-70px justify-content-center"">작업수량</div>
                            <div class=""d-flex w-70px justify-content-center"">전체수량</div></div>
                        ");
                __builder.OpenElement(41, "div");
                __builder.AddAttribute(42, "class", "d-flex justify-content-between w-150px");
                __builder.OpenElement(43, "div");
                __builder.AddAttribute(44, "class", "d-flex w-70px justify-content-center");
                // WorkOutQty is text. Both null and "" are shown as "0".
                __builder.AddContent(45, item.WorkOutQty == "" || item.WorkOutQty == null ? "0" : item.WorkOutQty);
                __builder.CloseElement();
                __builder.AddMarkupContent(46, @"
                            ");
                __builder.OpenElement(47, "div");
                __builder.AddAttribute(48, "class", "d-flex w-70px justify-content-center");
                __builder.AddContent(49, item.WorkOrderQty);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.AddMarkupContent(50, @"
                    ");
                __builder.OpenElement(51, "div");
                __builder.AddAttribute(52, "class", "text-end  fs-6 pe-3");
                // Both quantities are compared as int. With 10 out of 10 the completed badge
                // shows, and below that the in-progress badge.
                if (Convert.ToInt32(item.WorkOutQty) >= Convert.ToInt32(item.WorkOrderQty))
                {
                    __builder.AddMarkupContent(53, @"<div class=""badge badge-light-danger"">작업완료</div>");
                }
                else
                {
                    __builder.AddMarkupContent(54, @"<div class=""badge badge-light-success"">작업 중</div>");
                }
                __builder.CloseElement();
            }
            else if (opt.Contains("IsOut") || isOut)
            {
                __builder.OpenElement(55, "div");
                __builder.AddAttribute(56, "class", $"text-end fs-6 w-80px d-flex flex-column {(isOut ? "text-danger" : "text-primary")}");
                __builder.OpenElement(57, "span");
                __builder.AddContent(58, $"{_tempQty:#,0.#}");
                __builder.CloseElement();
                __builder.AddMarkupContent(59, @"
                        ");
                __builder.OpenElement(60, "span");
                __builder.AddAttribute(61, "class", "fs-8 text-secondary");
                __builder.AddContent(62, isOut ? "사용" : "");
                __builder.CloseElement();
                __builder.CloseElement();
            }

            // The first stock summary shows only when isStockshow is set. The second shows
            // whenever it exists.
            if (item.ItemStockSummary != null)
            {
                if (isStockshow)
                {
                    __builder.OpenElement(63, "div");
                    __builder.AddAttribute(64, "class", " d-flex flex-column text-end fs-6 w-80px pe-3");
                    __builder.OpenElement(65, "span");
                    __builder.AddContent(66, $"{item.ItemStockSummary.Qty:#,0.#}");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(67, @"
                        ");
                    __builder.AddMarkupContent(68, @"<span class=""fs-8 text-secondary"">재고 수량</span>");
                    __builder.CloseElement();
                }
            }

            if (item.ItemStockSummary2 != null)
            {
                __builder.OpenElement(69, "div");
                __builder.AddAttribute(70, "class", " d-flex flex-column text-end fs-6 w-80px pe-3");
                __builder.OpenElement(71, "span");
                __builder.AddContent(72, $"{item.ItemStockSummary2.Qty:#,0.#}");
                __builder.CloseElement();
                __builder.AddMarkupContent(73, @"
                        ");
                __builder.AddMarkupContent(74, @"<span class=""fs-8 text-secondary"">불출재고</span>");
                __builder.CloseElement();
            }

            __builder.CloseElement();

        }

        /// <summary>
        /// Evaluated when the component instance is created, so the date is the creation date.
        /// </summary>
        [Parameter] public string ExportExcelName { get; set; } = @$"Excel_{DateTime.Now.ToString("yyyy-MM-dd")}";

        /// <summary>
        /// Appended last in GridClass, after the generated classes.
        /// </summary>
        [Parameter] public string GridClass2 { get; set; } = "";

        /// <summary>
        /// Returns a cell template that looks up the row's property at render time and picks a
        /// display or an editor from Gc_Type.
        /// </summary>
        public RenderFragment<object> _Bind_ColumnTemplate(EntityFieldDetail column, bool isPopGrid = false)
        {
            return context => __builder =>
            {
                PropertyInfo propertyInfo = Elvavo.RxControls.Data.Entity.EntityHelper.GetProp(context, column.FieldName);
                // A FieldName that doesn't resolve on the row renders an empty cell.
                if (column == null || propertyInfo == null) return;

                object rowContext = context;
                string bodyType = column.Gc_Type;
                string path = column.FieldName;

                // Editors are enabled only for writable columns.
                bool enabled = column.Gc_ReadOnly == false ? true : false;
                object propValue = Elvavo.RxControls.Data.Entity.EntityHelper.GetPropValue(context, column.FieldName);

                // Text-like types get inline editors only in CellEditor mode on writable columns;
                // otherwise they render as clickable text.
                if (bodyType == "Text" || bodyType == "String" || bodyType == "Link-ItemCode" || bodyType == "Link-LotNo" || bodyType == "DatePicker")
                {
                    if (Mode == RsComponent.RsGridModes.CellEditor && column.Gc_ReadOnly == false) 
                    {
                        if (bodyType == "Link-ItemCode")
                        {
                            // Link-ItemCode needs EditMode too. It shows a lookup textbox for
                            // typing, and a div beside it with the current value.
                            if(this.EditMode && column.Gc_ReadOnly == false)
                            {
                                __builder.OpenElement(1, "div");
                                __builder.AddAttribute(2, "class", @$"position-relative mt-n1 ms-n3 me-n3 min-w-100px");
                                // Tags the cell with the column's EdID so the script can tell
                                // which column it belongs to.
                                __builder.AddAttribute(3, "data-rs-column-id", column.EdID);

                                __builder.OpenComponent<JalveTec.RxComponents.Component.RsTextbox>(4);
                                __builder.AddAttribute(5, "Type", JalveTec.RsComponent.RsTextBoxTypes.Textbox);
                                __builder.AddAttribute(6, "Enabled", enabled);
                                __builder.AddAttribute(7, "Tag", column);
                                __builder.AddAttribute(8, "ContainerClass", @$"rxEditCell Link-ItemCode link-editor");
                                __builder.AddAttribute(9, "Class", @$"w-f-12 f-ns-normal h-25px rounded-1");
                                __builder.AddAttribute(10, "DebounceDelay", 0);
                                // Clearing the text reports an empty link through
                                // _LinkItemCode_OnChanged. Each key refilters the lookup through
                                // _LinkItemCode_OnKeydown.
                                __builder.AddAttribute(11, "OnChagned", EventCallback.Factory.Create<RsTextBoxArgs>(this, _LinkItemCode_OnChanged));
                                __builder.AddAttribute(12, "OnKeydown", EventCallback.Factory.Create<RsTextBoxArgs>(this, _LinkItemCode_OnKeydown));
                                 

                                __builder.CloseComponent();
                                __builder.CloseElement();

                                __builder.OpenElement(15, "div");
                                __builder.AddAttribute(16, "class", $"rs-grid-cell-content link-text w-100 rounded-1 {column.Gc_Background}");
                                __builder.AddAttribute(17, "style");
                                __builder.AddContent(18, propValue);
                                __builder.CloseElement();
                            }
                            else
                            {
                                __builder.OpenElement(10, "span");
                                __builder.AddAttribute(11, "class", @$"text-dark");
                                __builder.AddContent(12, propValue);
                                __builder.CloseElement();

                            }

                        }
                        else if (bodyType == "DatePicker")
                        {
                        }
                        else if (path == "Item.ItemCode")
                        {
                            __builder.OpenElement(-3, "div");
                            __builder.AddAttribute(-2, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyHandlerTb_code));
                            __builder.AddAttribute(-1, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, hasFocus2));
                            __builder.OpenComponent<Telerik.Blazor.Components.TelerikTextBox>(0);
                            __builder.AddAttribute(1, "DebounceDelay", 0);
                            __builder.AddAttribute(2, "Value", propValue?.ToString());
                            // Each change writes to the row and raises OnCellValueChanged.
                            __builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<string>(this, (string val) => OnValueChanged_ItemCode(val, column.FieldName, rowContext)));
                            __builder.AddAttribute(4, "Enabled", enabled);
                            __builder.AddAttribute(5, "Class", $"rxEditCell");
                            __builder.CloseComponent();
                            __builder.CloseElement();
                        }
                        else if (path == "Item.ItemName")
                        {
                            __builder.OpenElement(-3, "div");
                            __builder.AddAttribute(-2, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyHandlerTb));
                            __builder.AddAttribute(-1, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, hasFocus2));
                            __builder.OpenComponent<Telerik.Blazor.Components.TelerikTextBox>(0);
                            __builder.AddAttribute(1, "DebounceDelay", 0);
                            __builder.AddAttribute(2, "Value", propValue?.ToString());
                            __builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<string>(this, (string val) => OnValueChanged_Name(val, column.FieldName, rowContext)));
                            __builder.AddAttribute(4, "Enabled", enabled);
                            __builder.AddAttribute(5, "Class", $"rxEditCell");
                            __builder.CloseComponent();
                            __builder.CloseElement();
                        }
                        else
                        {
                            // Other text columns need EditMode as well. Without it they fall back
                            // to plain text even in CellEditor mode.
                            if (this.EditMode && column.Gc_ReadOnly == false)
                            {
                                string textBoxClass = $"rxEditCell text text-dark h-30px rounded-1 rs-cell-tooltip {column.Gc_Background}";
                                __builder.OpenComponent<Telerik.Blazor.Components.TelerikTextBox>(0);
                                __builder.AddAttribute(1, "Value", propValue?.ToString());
                                __builder.AddAttribute(2, "Enabled", enabled);
                                __builder.AddAttribute(3, "Class", textBoxClass);
                                __builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, (string val) => _StringValueChangedHandler(propertyInfo, context, val, path)));
                                __builder.CloseComponent();
                            }
                            else
                            {
                                __builder.OpenElement(1, "span");
                                __builder.AddAttribute(2, "class", @$"text-dark");
                                __builder.AddContent(3, propValue);
                                __builder.CloseElement();
                            }


                        }



                    }
                    else
                    {
                        __builder.OpenElement(3, "div");
                        __builder.AddAttribute(4, "class", $"rs-grid-cell-content rs-cell-tooltip {column.Gc_Background}");
                        __builder.OpenElement(5, "span");
                        // Clicking the value calls Detail, which acts only when IsDetailMode is
                        // on.
                        __builder.AddAttribute(6, "onclick", EventCallback.Factory.Create(this, () => Detail(propValue, path)));
                        __builder.AddAttribute(7, "style", "");
                        __builder.AddContent(8, propValue);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }

                }
                else if (bodyType == "ComboBox")
                {
                    // ComboBox cells map stored codes to names using the group code in
                    // Gc_Code_Value.
                    string id = column.Gc_Code_Value;

                    bool enableBtn = column.Gc_ReadOnly == false ? true : false;
                    bool enableData = (column.CheckEditable == null || column.CheckEditable(context) == true) ? true : false;

                    List<GroupCodeItem> _codeList = null;

                    // A list on the column wins. Otherwise the codes are looked up again on every
                    // render of the cell.
                    if (column.CodeItems != null)
                    {
                        _codeList = column.CodeItems;
                    }
                    else
                    {
                        _codeList = JalveTec.Common.AppCommon.AppCommon.GetCodeItems(id, "1000", "10", true, false);
                    }

                    if (this.EditMode && column.Gc_ReadOnly == false)
                    {
                        __builder.OpenElement(0, "span");
                        __builder.OpenComponent<TelerikComboBox<GroupCodeItem, string>>(1);
                        __builder.AddAttribute(2, "Data", _codeList);
                        __builder.AddAttribute(3, "TextField", "CodeName");
                        __builder.AddAttribute(4, "ValueField", "CodeValue");
                        __builder.AddAttribute(5, "Clearable", false);
                        __builder.AddAttribute(6, "Enabled", enableBtn);
                        __builder.AddAttribute(7, "Value", propValue?.ToString());
                        // The combo box stores CodeValue and shows CodeName, and a change goes
                        // through OnValueChanged_Code.
                        __builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => OnValueChanged_Code(v, column.FieldName, rowContext)));
                        __builder.AddAttribute(9, "Class", $"btn-d-none rxEditCell rxEditCombo");
                        __builder.CloseComponent();
                        __builder.CloseElement();
                    }
                    else
                    {
                        // Read-only display shows the name for the stored code; a value of "A1"
                        // with an entry ("A1", "Active") shows "Active". No match shows an empty
                        // string.
                        var codeItem = _codeList.FirstOrDefault(x => x.CodeValue == propValue?.ToString());
                        var val = codeItem == null ? "" : codeItem.CodeName;

                        __builder.OpenElement(0, "span");
                        __builder.AddAttribute(1, "class", @$"text-dark");
                        __builder.AddContent(2, val);
                        __builder.CloseElement();
                    }
                    
                }
                else if (bodyType == "LoginUser")
                {
                    // Same as ComboBox, but the list is built from users, with UserName as the
                    // text and LoginID as the stored value.
                    string id = column.Gc_Code_Value;

                    bool enableBtn = column.Gc_ReadOnly == false ? true : false;
                    bool enableData = (column.CheckEditable == null || column.CheckEditable(context) == true) ? true : false;

                    List<GroupCodeItem> _codeList = null;

                    if (column.CodeItems != null)
                    {
                        _codeList = column.CodeItems;
                    }
                    else
                    {
                        _codeList = new List<GroupCodeItem>();
                        var userList = JalveTec.Common.AppCommon.AppCommon.GetUsers("", "1000", "10", true);

                        foreach (var item in userList)
                        {
                            var code_user = new GroupCodeItem()
                            {
                                CodeName = item.UserName,
                                CodeValue = item.LoginID
                            };
                            _codeList.Add(code_user);
                        }
                    }

                    if (this.EditMode && column.Gc_ReadOnly == false)
                    {
                        __builder.OpenElement(0, "span");
                        __builder.OpenComponent<TelerikComboBox<GroupCodeItem, string>>(1);
                        __builder.AddAttribute(2, "Data", _codeList);
                        __builder.AddAttribute(3, "TextField", "CodeName");
                        __builder.AddAttribute(4, "ValueField", "CodeValue");
                        __builder.AddAttribute(5, "Clearable", false);
                        __builder.AddAttribute(6, "Enabled", enableBtn);
                        __builder.AddAttribute(7, "Value", propValue?.ToString());
                        __builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => OnValueChanged_Code(v, column.FieldName, rowContext)));
                        __builder.AddAttribute(9, "Class", $"btn-d-none rxEditCell rxEditCombo");
                        __builder.CloseComponent();
                        __builder.CloseElement();
                    }
                    else
                    {
                        var codeItem = _codeList.FirstOrDefault(x => x.CodeValue == propValue?.ToString());
                        var val = codeItem == null ? "" : codeItem.CodeName;

                        __builder.OpenElement(0, "span");
                        __builder.AddAttribute(1, "class", @$"text-dark");
                        __builder.AddContent(2, val);
                        __builder.CloseElement();
                    }

                }
                else if (bodyType == "DateTime") //Date Only
                {
                    // Defaults to "yyyy-MM-dd" and wraps the format into the composite format
                    // "{0:yyyy-MM-dd}" for display.
                    string Gc_DataFormat = column.Gc_DataFormat;
                    if(string.IsNullOrEmpty(Gc_DataFormat))
	                {
                        Gc_DataFormat = "yyyy-MM-dd";
	                }
                    string Format = "{0:" + Gc_DataFormat + "}";
 
                    if (this.EditMode && column.Gc_ReadOnly == false)
                    {
                        // A null value opens the editor at the current time. Nothing is written
                        // until the user changes it.
                        DateTime val = DateTime.Now;
                        if (propValue != null)
                            val = Convert.ToDateTime(propValue);
                        __builder.OpenElement(0, "span");
                        __builder.OpenComponent<Telerik.Blazor.Components.TelerikDateInput<DateTime>>(1);
                        __builder.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, (DateTime val) => _DateTimeValueChangedHandler(propertyInfo, context, val, path)));
                        __builder.AddAttribute(3, "Value", val);

                        __builder.AddAttribute(4, "Format", Gc_DataFormat);
                        __builder.AddAttribute(5, "Class", $"rxEditCell rxNoKeyup rxNoSelect w-fs-10");
                        __builder.CloseComponent();
                        __builder.CloseElement();
                    }
                    else
                    {

                        __builder.OpenElement(0, "div");
                        __builder.AddAttribute(1, "class", $"rs-grid-cell-content");
                        // A null value is formatted as an empty string.
                        __builder.AddContent(2, string.Format(Format, propValue));
                        __builder.CloseElement();
                    }
                }
                else if (bodyType == "DateTime2") //Date & Time
                {
                    // Date and time: the default format is "yyyy-MM-dd HH:mm:ss", and the editor
                    // uses the same format.
                    string Gc_DataFormat = column.Gc_DataFormat;
                    if (string.IsNullOrEmpty(Gc_DataFormat))
                    {
                        Gc_DataFormat = "yyyy-MM-dd HH:mm:ss";
                    }
                    string Format = "{0:" + Gc_DataFormat + "}";

                    DateTime val = DateTime.Now;
                    if (propValue != null)
                        val = Convert.ToDateTime(propValue);


                    if (this.EditMode && column.Gc_ReadOnly == false)
                    {
                        __builder.OpenElement(0, "span");
                        __builder.OpenComponent<Telerik.Blazor.Components.TelerikDateInput<DateTime>>(1);
                        __builder.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, (DateTime val) => _DateTimeValueChangedHandler(propertyInfo, context, val, path)));
                        __builder.AddAttribute(3, "Value", val);
                        __builder.AddAttribute(4, "Format", Gc_DataFormat);
                        __builder.AddAttribute(5, "Class", $"rxEditCell rxNoKeyup");
                        __builder.CloseComponent();
                        __builder.CloseElement();
                    }
                    else
                    {
                        // With the default format the display splits into two lines: the date,
                        // then a small 12-hour time in which 14:05 shows as "PM 02:05" under an
                        // English culture.
                        if (Gc_DataFormat == "yyyy-MM-dd HH:mm:ss")
                        {
                            __builder.OpenElement(0, "div");
                            __builder.AddAttribute(6, "class", $"rs-grid-cell-content lh-1");
                            // A null value or DateTime.MinValue leaves the cell empty.
                            if ((propValue != null && val != DateTime.MinValue))
                            {
                                __builder.OpenElement(7, "div");
                                __builder.AddContent(8, $"{propValue:yyyy-MM-dd}");

                                __builder.CloseElement();

                                __builder.OpenElement(91, "div");
                                __builder.AddAttribute(92, "class", "text-muted");
                                __builder.OpenElement(93, "small");
                                __builder.AddContent(94, $"{propValue:tt hh:mm}");
                                __builder.CloseElement();
                                __builder.CloseElement();
                            }



                            __builder.CloseElement();
                        }
                        else
                        {
                            // A custom format is shown on one line. It is also blank for a null
                            // value or MinValue.
                            __builder.OpenElement(12, "div");
                            __builder.AddAttribute(13, "class", $"rs-grid-cell-content lh-1");
                            if ((propValue != null && val != DateTime.MinValue))
                            {
                                __builder.OpenElement(14, "div");
                                __builder.AddContent(15, string.Format(Format, propValue));
                                __builder.CloseElement();
                            }
                            __builder.CloseElement();
                        }
                     
                    }
                }
                else if (bodyType == "Decimal")
                {
                    // Gc_Mask is a numeric format such as "#,0.00": the editor takes it as is and
                    // the display wraps it into a composite format.
                    string str_format = string.IsNullOrEmpty(column.Gc_Mask) ? "{0:#,0.###}" : "{0:" + column.Gc_Mask + "}";
                    string display_format = string.IsNullOrEmpty(column.Gc_Mask) ? "#,0.###" : column.Gc_Mask ;
 

                    // The editor appears only when EditMode is on, the column is writable,
                    // CheckEditable allows this row and no OnCellEditing subscriber vetoed it.
                    bool enableEditing = (column.CheckEditable == null || column.CheckEditable(context) == true) ? true : false;
                    bool _IsCellEditing = IsCellEditing(column, context);
                    bool is_editing = EditMode && column.Gc_ReadOnly == false && enableEditing && _IsCellEditing;

                    if(is_editing)
                    {
                        string style_class = @$"rxEditCell text text-dark text-end {column.Gc_Background}";
                        int decimalLength = column.DecimalLength;
                        bool isArrows = column.IsArrows;

                        __builder.OpenElement(0, "span");
                        __builder.AddAttribute(-2, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyHandlerTb));
                        __builder.AddAttribute(-1, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, hasFocus2));
                        __builder.AddAttribute(0, "name", "test");
                        __builder.OpenComponent<Telerik.Blazor.Components.TelerikNumericTextBox<decimal>>(1);//Decimal 만 허용


                        // Convert.ToDecimal turns null into 0, so an empty cell opens at 0.
                        __builder.AddAttribute(2, "Value", Convert.ToDecimal(propValue));
                        __builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<decimal>(this, (decimal val) => _DecimalValueChangedHandler(propertyInfo, context, val, path)));
                        __builder.AddAttribute(4, "EnableMouseWheel", isArrows);
                        __builder.AddAttribute(5, "Tag", "decimal-value");
                        __builder.AddAttribute(6, "Enabled", enabled);
                        __builder.AddAttribute(7, "Decimals", decimalLength);
                        __builder.AddAttribute(8, "Format", display_format);

                        // The editor doesn't accept values below 0.
                        __builder.AddAttribute(9, "Min", 0M);

                        __builder.AddAttribute(10, "Class", $"{style_class}");
                        __builder.CloseComponent();
                        __builder.CloseElement();
                    }
                    else
                    {

                        __builder.OpenElement(19, "div");
                        __builder.AddAttribute(20, "class", $"rs-grid-cell-content");

                        // The default "{0:#,0.###}" shows 1234.5 as "1,234.5" and 0.12345 as
                        // "0.123".
                        __builder.AddContent(22, string.Format(str_format, propValue));
                        __builder.CloseElement();
                    }
                }
                else if (bodyType?.ToUpper() == "INT")
                {
                    if (EditMode)
                    {
                        string _style_span = $"rxEditCell text text-dark text-end rs-grid-cell-content {column.Gc_Background + column.Gc_Foreground}";
                        string _str_format = "#,0.#";

                        __builder.OpenElement(0, "span");
                        __builder.AddAttribute(-2, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyHandlerTb));
                        __builder.AddAttribute(-1, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, hasFocus2));
                        __builder.AddAttribute(0, "name", "test");
                        __builder.OpenComponent<Telerik.Blazor.Components.TelerikNumericTextBox<decimal>>(1);//Decimal 만 허용


                        // The stored value is rounded to an int first, so 7.6 opens as 8.
                        __builder.AddAttribute(2, "Value", Convert.ToDecimal(Convert.ToInt32(propValue)));
                        __builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<decimal>(this, (decimal val) => _IntValueChangedHandler(propertyInfo, context, val, path)));
                        __builder.AddAttribute(4, "EnableMouseWheel", false);
                        __builder.AddAttribute(5, "Enabled", enabled);
                        __builder.AddAttribute(6, "Decimals", 0);
                        __builder.AddAttribute(7, "Min", 0M);
                        __builder.AddAttribute(8, "Format", _str_format);

                        __builder.AddAttribute(9, "Class", _style_span);
                        __builder.CloseComponent();
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.OpenElement(19, "div");
                        __builder.AddAttribute(20, "class", $"rs-grid-cell-content");
                        // Shows 1234 as "1,234".
                        __builder.AddContent(22, string.Format("{0:#,0.#}", propValue));
                        __builder.CloseElement();
                    }
                }
                else if (bodyType == "Boolean")
                {
                    // Boolean cells always render a switch, even outside EditMode; a read-only
                    // column gets a disabled one.
                    __builder.OpenComponent<Telerik.Blazor.Components.TelerikSwitch<bool>>(0);
                    // A null value shows as off.
                    __builder.AddAttribute(2, "Value", Convert.ToBoolean(propValue));
                    __builder.AddAttribute(3, "OnLabel", " ");
                    __builder.AddAttribute(4, "OffLabel", " ");
                    __builder.AddAttribute(5, "Enabled", enabled);
                    __builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool val) => _BooleanValueChangedHandler(propertyInfo, context, val, path)));
                    __builder.CloseComponent();
                }
                else
                {
                    if (EditMode)
                    {
                        // Any other type in EditMode gets a numeric editor whose changes go
                        // through _DecimalValueChangedHandler. Outside EditMode the raw value is
                        // printed.
                        __builder.OpenComponent<Telerik.Blazor.Components.TelerikNumericTextBox<object>>(0);
                        __builder.AddAttribute(11, "Class", $"flat");
                        __builder.AddAttribute(15, "Enabled", enabled);
                        __builder.AddAttribute(16, "Value", propValue);
                        __builder.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<object>(this, (object val) => _DecimalValueChangedHandler(propertyInfo, context, val, path)));
                        __builder.AddAttribute(32, "Min", 0);
                        __builder.AddAttribute(33, "class", @$"rxEditCell");
                        __builder.CloseComponent();

                    }
                    else
                    {
                        __builder.OpenElement(26, $"span");
                        __builder.AddContent(27, propValue);
                        __builder.CloseElement();
                    }
                }
            };
        }

        /// <summary>
        /// The Sum footer adds up all of ItemsSource, not just the filtered page. Any number is
        /// added as decimal and a null counts as 0.
        /// </summary>
        public RenderFragment<FooterTemplateContext> _Bind_ColumnFooterTemplate(EntityFieldDetail column, bool isPopGrid = false)
        {
            return context => __builder =>
            {
                if (column.SumFunctionType == "Sum")
                {
                    decimal sum = default;
                    var path = column.FieldName;
                    // Convert.ToDecimal turns null into 0, so values 1.5, null and 2 sum to 3.5. A
                    // non-numeric string throws FormatException while the footer renders.
                    foreach (var item in ItemsSource)
                    {
                        var val = Convert.ToDecimal(EntityHelper.GetPropValue(item, path));
                        sum += val;
                    }
                    
                    __builder.OpenElement(0, "div");
                    __builder.AddAttribute(1, "class", "text-end pe-2");
                    __builder.OpenElement(2, "span");
                    // "#,0.##" shows 1234.567 as "1,234.57".
                    __builder.AddContent(3, $"{sum:#,0.##}");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else if(!string.IsNullOrEmpty(column.SumText))
                {
                    __builder.OpenElement(0, "div");
                    __builder.AddAttribute(1, "class", "text-start ps-2");
                    __builder.OpenElement(2, "span");
                    __builder.AddContent(3, column.SumText);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            };
        }

        private string Placeholder { get; set; } = "Filter...";
        private int? SearchBoxWidth { get; set; } = 200;
        private int DebounceDelay { get; set; } = 200;


        #region DropDown-Link

        /// <summary>
        /// Checked by the Enter key handlers and reset to empty by _SetItem and ClosePopup.
        /// </summary>
        private string SearchWord { get; set; } = string.Empty;

        #endregion
    }
}
