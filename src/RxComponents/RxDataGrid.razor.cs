/*
 * Draws an editable, pageable data grid directly into the Blazor render tree instead of through
 * Razor markup. The output has an optional search and Excel toolbar, a header table with group and
 * column rows, a body table whose rows can carry group headers, merged cells, subtotals and a
 * total, and a Telerik pager. Rows and cells carry data-* indexes that browser script sends back
 * through the [JSInvokable] methods to open popups, pick items and clear values. Typing in the
 * search box is debounced into FilterItemsSource, and IsFilterMode decides whether that list or
 * ItemsSource is drawn, counted and paged. Export turns the columns and items into a DataTable,
 * writes it with MiniExcel and downloads it.
 */
using Microsoft.AspNetCore.Components;
using Elvavo.RxControls.Data.Entity;
using JalveTec.Common.AppCommon;

using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

using System.Data;
using System.Reflection;
using JalveTec.Services;
using JalveTec.RsComponent;
using static JalveTec.Common.AppCommon.AppCommon;
using RxMES.Core.Model.BS;
using RxMES.Core.Model.MM;
using RxMES.Core.Model.System;

using BlazorDownloadFile;
using MiniExcelLibs;


namespace JalveTec.RxComponents;

/// <summary>
/// Render state and handler state live together on the instance. RowStateDataList is rebuilt on
/// every render for the rows on the current page. SelectedRows and SelectedColumns persist across
/// renders. The filter fields are written by the background search worker and then read by the next
/// render.
/// </summary>
public class RxDataGrid : ComponentBase
{
    /// <summary>
    /// The header and body are separate tables in separate containers. The header's colgroup stays
    /// empty, while the body's colgroup gets one col per visible column. The sequence numbers are
    /// fixed per source position, as the diff requires, and a number may repeat inside a loop.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The toolbar wrapper is emitted only when at least one of its two parts is wanted.
        // Without either part, the grid starts directly with its container div.
        if (IsShowSearchToolbar || IsShowExportExcel)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex justify-content-between mb-3");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "min-w-300px max-w-300px d-flex align-items-center");
            if (IsShowSearchToolbar)
            {
                builder.AddMarkupContent(4, "<span class=\"svg-icon svg-icon-1 position-absolute ms-4\"><svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><rect opacity=\"0.5\" x=\"17.0365\" y=\"15.1223\" width=\"8.15546\" height=\"2\" rx=\"1\" transform=\"rotate(45 17.0365 15.1223)\" fill=\"currentColor\"></rect>\r\n                        <path d=\"M11 19C6.55556 19 3 15.4444 3 11C3 6.55556 6.55556 3 11 3C15.4444 3 19 6.55556 19 11C19 15.4444 15.4444 19 11 19ZM11 5C7.53333 5 5 7.53333 5 11C5 14.4667 7.53333 17 11 17C14.4667 17 17 14.4667 17 11C17 7.53333 14.4667 5 11 5Z\" fill=\"currentColor\"></path></svg></span>");
                builder.OpenElement(5, "input");
                builder.AddAttribute(6, "type", "text");
                builder.AddAttribute(7, "data-kt-ecommerce-edit-order-filter", "search");
                // Key-up starts or extends the debounce in OnDataSearch. The input event stores
                // the raw text in FilterWord on every keystroke, so the word is already current
                // when the search finally runs.
                builder.AddAttribute(8, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnDataSearch));
                builder.AddAttribute(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => FilterWord = e.Value?.ToString()));
                builder.AddAttribute(10, "class", "form-control form-control-solid w-100 ps-12 p-0 h-34px");
                builder.AddAttribute(11, "placeholder", "Search Data");
                // The displayed value is bound two-way to DisplayFilterWord through onchange. The
                // search itself reads only FilterWord, so the two properties can differ until the
                // input loses focus.
                builder.AddAttribute(12, "value", BindConverter.FormatValue(DisplayFilterWord));
                builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, (string word) => DisplayFilterWord = word, DisplayFilterWord));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "text-right pe-1");
            if (IsShowExportExcel)
            {
                builder.OpenElement(17, "button");
                builder.AddAttribute(18, "class", "btn btn-light btn-sm btn-active-success");
                // Passing an empty name makes RsExportExcelFile build the file name from the tick
                // count.
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ExportExcel("")));
                builder.AddMarkupContent(20, "<i class=\"fa-solid fa-download\"></i>");
                builder.AddMarkupContent(21, "<span>EXCEL</span>");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "id", ID);
        // A null Class leaves only a trailing space after the fixed class names.
        builder.AddAttribute(24, "class", "rxgrid rs-grid-style-table " + Class);
        builder.AddAttribute(25, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyUp));
        builder.AddAttribute(26, "style", ContainerStyle);
        // The flag is written as bool.ToString(), giving "True" or "False".
        builder.AddAttribute(27, "data-use-cursor", UseKeyCurosr.ToString());

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "grid-container");

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "header-container");
        builder.AddAttribute(32, "style", HeaderStyle);
        builder.OpenElement(33, "table");
        builder.AddAttribute(34, "class", "rx-table");
        builder.AddAttribute(35, "cellpadding", "0");
        builder.AddAttribute(36, "cellspacing", "0");
        builder.OpenElement(37, "colgroup");
        builder.CloseElement();
        builder.OpenElement(39, "thead");
        builder.AddContent(40, ThGroupHeaderRender());
        builder.AddContent(42, ThColumnHeaderRender());
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "content-container");
        builder.AddAttribute(46, "tabindex", "0");
        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "main-content");
        builder.OpenElement(49, "table");
        builder.AddAttribute(50, "class", "rx-table");
        builder.AddAttribute(51, "cellpadding", "0");
        builder.AddAttribute(52, "cellspacing", "0");
        builder.OpenElement(53, "colgroup");
        // Each visible column gets one col element, in ColumnsSource order. Columns with Gc_Hide
        // set are skipped here and in every later loop, so the col elements line up with the body
        // cells.
        if (ColumnsSource != null)
        {
            foreach (var column in ColumnsSource)
            {
                if (column.Gc_Hide)
                    continue;

                builder.AddContent(54, ColRender(column));
            }
        }
        builder.CloseElement();
        builder.OpenElement(56, "tbody");
        // AddContent runs the row fragment in place, so all row, subtotal and total logic executes
        // during this render pass.
        builder.AddContent(57, DataRowsRender());
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(59, "div");
        // The pager is always built but gets d-none when UsePager is false. In that case _PageSize
        // is 100000, so all rows up to that count fall on page 1.
        builder.AddAttribute(60, "class", "k-grid-pager px-2 footer-container " + (!UsePager ? "d-none" : "") + " ");
        builder.OpenComponent<Telerik.Blazor.Components.TelerikPager>(61);
        builder.AddComponentParameter(62, "Total", Total);
        builder.AddComponentParameter(63, "PageSize", _PageSize);
        builder.AddComponentParameter(64, "Class", "border-0 bg-transparent");
        builder.AddComponentParameter(65, "Page", PageIndex);
        // Changing pages only sets PageIndex. The callback targets this component, so the
        // component re-renders and DataRowsRender recomputes which rows fall inside the page
        // bounds.
        builder.AddComponentParameter(66, "PageChanged", EventCallback.Factory.Create<int>(this, (int page) => PageIndex = page));
        builder.AddComponentReferenceCapture(67, component => Pager = (Telerik.Blazor.Components.TelerikPager)component);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the col style from the column's width settings. With Gc_Width 100 and Gc_MinWidth 0,
    /// the style is width:100px;min-width:100px. With Gc_MinWidth 60, it is
    /// width:100px;min-width:60px. A negative minimum width adds no min-width at all, and a
    /// Gc_MaxWidth above zero adds max-width.
    /// </summary>
    RenderFragment ColRender(EntityFieldDetail column) => builder =>
    {
        var styles = new List<string>();
        string flex = column.Flex;

        if (column.Gc_Width > 0)
            styles.Add($"width:{column.Gc_Width}px");

        if (column.Gc_MinWidth == 0)
            styles.Add($"min-width:{column.Gc_Width}px");
        else if (column.Gc_MinWidth > 0)
            styles.Add($"min-width:{column.Gc_MinWidth}px");

        if (column.Gc_MaxWidth > 0)
            styles.Add($"max-width:{column.Gc_MaxWidth}px");

        builder.OpenElement(68, "col");
        builder.AddAttribute(69, "style", styles.ItemJoin(";"));
        builder.AddAttribute(70, "data-flex", flex);
        builder.CloseElement();
    };

    /// <summary>
    /// Renders one header row with a th per visible column. columnIndex counts only visible
    /// columns, so the rx-column-N class can differ from the data-col-item-index on body cells,
    /// which counts every column.
    /// </summary>
    RenderFragment ThColumnHeaderRender() => builder =>
    {
        if (ColumnsSource == null)
            return;

        var renderedColumns = new List<EntityFieldDetail>();
        int columnIndex = 0;

        builder.OpenElement(71, "tr");
        builder.AddAttribute(72, "class", "rw-column-row rx-main-column-row");

        foreach (var column in ColumnsSource.ToList())
        {
            if (column.Gc_Hide)
                continue;

            string columnName = column.UseColumnName ? column.DisplayColumnName : column.ColumnName;

            var styles = new List<string>();
            var classes = new List<string>();
            var contentClasses = new List<string>();

            classes.Add($"rx-column rx-column-{columnIndex}");
            contentClasses.Add("rx-column-content");
            contentClasses.Add("justify-content-center");

            if (column.Gc_MinWidth > 0)
                styles.Add($"min-width:{column.Gc_MinWidth}px");
            // When both widths are positive, two min-width entries are written and the later one,
            // from Gc_Width, wins in CSS. For example, MinWidth 50 and Width 120 give an effective
            // minimum of 120px.
            if (column.Gc_Width > 0)
                styles.Add($"min-width:{column.Gc_Width}px");

            classes.Add("rx-header-cell");

            // A fixed column is offset by the summed Gc_Width of the visible columns already
            // rendered. For example, with widths 80 and 120 before it, a fixed third column gets
            // left:200px.
            if (column.Gc_Fix)
            {
                classes.Add("rx-grid-cell-fix");
                int left = renderedColumns.Sum(x => x.Gc_Width);
                styles.Add($"left:{left}px");
            }

            builder.OpenElement(73, "th");
            builder.AddAttribute(74, "class", classes.ItemJoin(" ") + " overflow-hidden " + column.HeaderClass);
            builder.AddAttribute(75, "style", styles.ItemJoin(";"));
            builder.AddAttribute(76, "data-flex-mode", column.Flex);
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", contentClasses.ItemJoin(" "));
            builder.AddContent(79, columnName);
            builder.CloseElement();
            builder.CloseElement();

            renderedColumns.Add(column);
            columnIndex++;
        }

        builder.CloseElement();
    };

    /// <summary>
    /// Emits the group header row only when some visible column has a ColumnGroup. Consecutive
    /// visible columns with the same group text merge into one th, whose ColSpan counts them and
    /// whose Width sums their Gc_Width. For example, A(g1, 80), B(g1, 60) and C(g2, 100) give g1
    /// with colspan 2 and width 140, then g2 with colspan 1. Runs of ungrouped columns also form
    /// their own cells.
    /// </summary>
    RenderFragment ThGroupHeaderRender() => builder =>
    {
        bool? hasGroup = ColumnsSource?.Any(x => !x.Gc_Hide && !x.ColumnGroup.IsNullOrEmpty());
        var groups = new List<ColumnGroupStatus>();

        if (hasGroup.GetValueOrDefault())
        {
            foreach (var column in ColumnsSource.ToList())
            {
                if (column.Gc_Hide)
                    continue;

                var lastGroup = groups.LastOrDefault();
                // A group's IsFix comes from the first column of its run only. Text is compared
                // with !=, so a null group and an empty-string group count as different runs.
                if (lastGroup == null || lastGroup.Text != column.ColumnGroup)
                {
                    groups.Add(new ColumnGroupStatus
                    {
                        Text = column.ColumnGroup,
                        IsFix = column.Gc_Fix,
                        Width = column.Gc_Width,
                        ColSpan = 1
                    });
                }
                else
                {
                    lastGroup.ColSpan++;
                    lastGroup.Width += column.Gc_Width;
                }
            }

            builder.OpenElement(80, "tr");
            builder.AddAttribute(81, "class", "rw-column-row");

            ColumnGroupStatus prevGroup = null;
            foreach (var group in groups)
            {
                string fixClass = "";
                string style = "";
                if (group.IsFix)
                {
                    // A fixed group's left offset is the width of the group directly before it,
                    // not a running total. Fixed groups of widths 100 and 50 place a third fixed
                    // group at left:50px.
                    style = prevGroup == null ? "left:0px" : $"left:{prevGroup.Width}px";
                    fixClass = "rx-header-cell-fix";
                }

                builder.OpenElement(82, "th");
                builder.AddAttribute(83, "class", "rx-group-column rx-header-cell text-center " + fixClass);
                builder.AddAttribute(84, "colspan", group.ColSpan);
                builder.AddAttribute(85, "style", style);
                builder.AddContent(86, group.Text);
                builder.CloseElement();

                prevGroup = group;
            }

            builder.CloseElement();
        }
    };

    /// <summary>
    /// Walks the drawn source once and decides, item by item, what to emit. The per-item order is a
    /// subtotal row if the subtotal key changed, a group header if a group column changed, then the
    /// data row if the item is on the page. After that, the item's values are added to the running
    /// subtotals. A total row may follow the loop.
    /// </summary>
    RenderFragment DataRowsRender() => builder =>
    {
        // An empty ItemsSource draws no rows and no total row, whatever the filter list holds.
        if (ItemsSource == null || ItemsSource.Count() == 0)
            return;

        // These flags are computed once per render. A column with SumFunctionType "Sum" drives the
        // totals, and IsGroupColumn drives the group header rows.
        bool? hasSubSum = ColumnsSource?.Any(x => x.SumFunctionFields.IsNullOrEmpty("") != "");
        bool? hasTotalSum = ColumnsSource?.Any(x => x.SumFunctionType == "Sum");
        bool? hasGroupColumn = ColumnsSource?.Any(x => x.IsGroupColumn);

        object prevRenderedItem = null;
        object prevItem = null;
        int rowIndex = 0;
        int renderedCount = 0;
        // extraData lives for one render. It gains one entry per visible column for every item,
        // but the lookups by column with First always reach the entries added for the first item,
        // so those entries carry the running subtotals.
        var extraData = new List<CellExtraData>();
        // lastItem comes from ItemsSource even while the filter list is drawn. It is matched with
        // Equals, which compares references unless the item type overrides it.
        object lastItem = ItemsSource.Last();
        int itemIndex = -1;
        bool isFirstRender = true;

        RowStateDataList.Clear();

        // The same choice as DrawnItemsSource. A null filter list falls back to the full
        // ItemsSource.
        var source = IsFilterMode ? FilterItemsSource?.AsEnumerable() : ItemsSource;
        if (source == null)
            source = ItemsSource;

        foreach (object item in source.ToList())
        {
            itemIndex++;
            bool isLast = lastItem.Equals(item);
            // rowIndex is the item's position in the drawn source. With PageIndex 2 and page size
            // 20, positions 20 through 39 are on the page.
            bool inPage = rowIndex >= PageStartIndex && rowIndex <= PageEndIndex;

            if (ColumnsSource != null)
            {
                foreach (var column in ColumnsSource.ToList())
                {
                    if (column.Gc_Hide)
                        continue;

                    var cellData = new CellExtraData { Column = column, SubSum = 0m, TotalSum = 0m };
                    if (column.SumFunctionType == "Sum")
                    {
                        // TotalSum is recomputed over the whole ItemsSource, not the filtered
                        // list. Values that do not parse as decimal count as zero, so "12.5", null
                        // and "abc" total 12.5.
                        cellData.TotalSum = ItemsSource.Sum((object x) =>
                            decimal.TryParse(EntityHelper.GetPropValue(x, column.FieldName)?.ToString(), out decimal num) ? num : 0m);
                    }
                    extraData.Add(cellData);
                }
            }

            bool isSubSumBreak = false;
            // A subtotal break happens when any field in a sum column's comma-separated key list
            // differs from the previous item in the source. The static Equals makes two nulls
            // equal. The break is detected before the current item is added, so the subtotal row
            // closes the previous run.
            if (hasSubSum.GetValueOrDefault() && prevItem != null)
            {
                foreach (var cellData in extraData.Where(x => x.IsSumColumn).ToList())
                {
                    if (cellData.SubSumFieldList == null)
                        continue;

                    foreach (var fieldName in cellData.SubSumFieldList)
                    {
                        object curFieldValue = EntityHelper.GetPropValue(item, fieldName);
                        object prevFieldValue = EntityHelper.GetPropValue(prevItem, fieldName);
                        if (!Equals(curFieldValue, prevFieldValue))
                        {
                            isSubSumBreak = true;
                            break;
                        }
                    }

                    if (isSubSumBreak)
                        break;
                }
            }

            if (isSubSumBreak)
            {
                // On the page, the subtotal row is drawn, and drawing it also zeroes the sums. Off
                // the page, the sums are zeroed without output, so the next run still starts from
                // zero.
                if (inPage)
                {
                    builder.AddContent(87, SubSumCellRender(extraData, ColumnsSource));
                }
                else
                {
                    foreach (var cellData in extraData)
                        cellData.SubSum = 0m;
                }
            }

            bool isGroupStart = false;
            // Group header rows appear only for items on the page. The first rendered row always
            // opens a group, so each page starts with a header.
            if (inPage && hasGroupColumn.GetValueOrDefault())
            {
                if (renderedCount == 0)
                {
                    isGroupStart = true;
                }
                else if (prevItem != null)
                {
                    foreach (var groupColumn in ColumnsSource.Where(x => x.IsGroupColumn).ToList())
                    {
                        object curGroupValue = EntityHelper.GetPropValue(item, groupColumn.FieldName);
                        object prevGroupValue = EntityHelper.GetPropValue(prevItem, groupColumn.FieldName);
                        // A null current value never starts a group. Otherwise any change from the
                        // previous item in any group column starts one.
                        if (curGroupValue != null && !curGroupValue.Equals(prevGroupValue))
                        {
                            isGroupStart = true;
                            break;
                        }
                    }
                }

                if (isGroupStart)
                {
                    var groupTexts = new List<string>();
                    foreach (var groupColumn in ColumnsSource.Where(x => x.IsGroupColumn).ToList())
                    {
                        object groupValue = EntityHelper.GetPropValue(item, groupColumn.FieldName);
                        // Each group column's value is formatted with its Gc_DataFormat, and the
                        // texts are joined with " · ". For example, format N0 on 1500 gives 1,500
                        // under a culture with comma grouping.
                        if (!groupColumn.Gc_DataFormat.IsNullOrEmpty() && groupValue != null)
                        {
                            string format = "{0:" + groupColumn.Gc_DataFormat + "}";
                            groupValue = string.Format(format, groupValue);
                        }
                        groupTexts.Add($"{groupValue}");
                    }

                    // The group cell spans every visible column, so it fills the whole row.
                    int? visibleColumnCount = ColumnsSource?.Count(x => !x.Gc_Hide);

                    var groupRowStyles = new List<string>();
                    var groupRowClasses = new List<string>();
                    var groupCellClasses = new List<string>();

                    groupRowClasses.Add("rx-row-group");
                    groupRowStyles.Add($"height:{RowHeight}px");
                    groupCellClasses.Add("rx-row-group-cell");

                    builder.OpenElement(88, "tr");
                    builder.AddAttribute(89, "class", groupRowClasses.ItemJoin(" "));
                    builder.AddAttribute(90, "style", groupRowStyles.ItemJoin(";"));
                    builder.OpenElement(91, "td");
                    builder.AddAttribute(92, "colspan", visibleColumnCount);
                    builder.AddAttribute(93, "class", groupCellClasses.ItemJoin(" "));
                    builder.OpenElement(94, "div");
                    builder.AddAttribute(95, "class", "rx-row-group-cell-content");
                    builder.AddContent(96, groupTexts.ItemJoin(" · "));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            if (inPage)
            {
                // rowState is captured by the row's click closure and by every cell closure in
                // this row, so handlers receive the item together with its source position.
                var rowState = new JalveTec.RsComponent.RowStateData();
                rowState.Item = item;
                rowState.RowIndex = rowIndex;
                RowStateDataList.Add(rowState);

                var rowStyles = new List<string>();
                var rowClasses = new List<string>();
                rowClasses.Add("rx-row");
                rowClasses.Add($"rx-row-{rowIndex}");
                rowStyles.Add($"height:{RowHeight}px");

                var renderedColumns = new List<EntityFieldDetail>();

                // RowRendering is a plain delegate called inline during the render. It may return
                // a Class and Style, which are appended to the row's own.
                if (RowRendering != null)
                {
                    var rowArgs = new JalveTec.RsComponent.RowEventArgs();
                    rowArgs.RowState = rowState;
                    RowRendering(rowArgs);
                    rowState.Class = rowArgs.Class;
                    rowState.Style = rowArgs.Style;
                }

                if (!rowState.Class.IsNullOrEmpty())
                    rowClasses.Add(rowState.Class);
                if (!rowState.Style.IsNullOrEmpty())
                    rowStyles.Add(rowState.Style);

                // A row shows as selected by matching RowIndex, which is a position. After
                // filtering changes the drawn list, a stored selection marks whichever item now
                // sits at that position.
                if (SelectedRows.Any(x => x.RowIndex == rowState.RowIndex))
                    rowClasses.Add("rx-row-selected");

                builder.OpenElement(97, "tr");
                builder.AddAttribute(98, "class", rowClasses.ItemJoin(" "));
                builder.AddAttribute(99, "style", rowStyles.ItemJoin(";"));
                builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRowClick(rowState)));
                // data-row-item-index equals rowIndex here, since both count every item of the
                // drawn source. Script sends it back to showSearchItem, selectItemMaster and
                // clearCellValue, which index DrawnItemsSource with it.
                builder.AddAttribute(101, "data-row-index", rowIndex);
                builder.AddAttribute(102, "data-row-item-index", itemIndex);

                int cellIndex = 0;
                // colItemIndex counts every column, hidden ones included, so it indexes
                // ColumnsSource directly for the invokable methods. cellIndex counts only visible
                // cells.
                int colItemIndex = -1;
                bool prevCellMerged = false;

                if (ColumnsSource != null)
                {
                    foreach (var column in ColumnsSource.ToList())
                    {
                        colItemIndex++;
                        if (column.Gc_Hide)
                            continue;

                        var contentClasses = new List<string>();
                        var cellClasses = new List<string>();
                        var cellStyles = new List<string>();
                        string flexWidth = string.Empty;

                        var cellState = new JalveTec.RsComponent.CellStateData();
                        cellState.CellIndex = cellIndex;

                        bool isMerged = false;
                        // prevRenderedItem is null when the previous item was off the page, so the
                        // first row of a page never merges with the row above it.
                        object prevValue = EntityHelper.GetPropValue(prevRenderedItem, column.FieldName);
                        object value = EntityHelper.GetPropValue(item, column.FieldName);
                        object displayValue = value;

                        if (column.Gc_Type != null)
                        {
                            // A decimal column without a format gets "#,###.##" written onto the
                            // shared column object. The default therefore sticks for later rows,
                            // subtotals, totals and later renders.
                            if (column.Gc_Type.ToLower() == "decimal" && column.Gc_DataFormat.IsNullOrEmpty())
                                column.Gc_DataFormat = "#,###.##";
                        }

                        if (!column.Gc_DataFormat.IsNullOrEmpty())
                        {
                            string format = "{0:" + column.Gc_DataFormat + "}";
                            displayValue = string.Format(format, value?.ToString());
                        }

                        cellClasses.Add("rx-grid-cell");
                        contentClasses.Add("rx-grid-cell-content");

                        if (!column.Gc_Background.IsNullOrEmpty())
                            contentClasses.Add(column.Gc_Background);

                        contentClasses.Add(_GetContentCss(column));

                        // A cell merges when its value equals the previous rendered row's value
                        // and it is not at a group start, but only if it is the first visible cell
                        // or the cell to its left also merged. For example, with rows
                        // (X,1),(X,1),(X,2),(Y,1): row 2 merges A and B, row 3 merges only A, and
                        // row 4 merges neither.
                        if (column.IsCellMergingEnabled && prevValue != null && prevValue.Equals(value) && !isGroupStart)
                        {
                            if (cellIndex == 0 || (cellIndex > 0 && prevCellMerged))
                                isMerged = true;
                        }

                        // A merged cell keeps its text, and the rx-text-transparent class is added
                        // to its content, while the cell gets rx-grid-cell-merge.
                        if (isMerged)
                        {
                            contentClasses.Add("rx-text-transparent");
                            cellClasses.Add("rx-grid-cell-merge");
                        }

                        if (column.Gc_Fix)
                        {
                            cellClasses.Add("rx-grid-cell-fix");
                            int left = renderedColumns.Sum(x => x.Gc_Width);
                            cellStyles.Add($"left:{left}px");
                        }

                        // Explicit width, max-width and min-width styles go only on the first
                        // rendered row of the page. Max-width falls back to Gc_Width when
                        // Gc_MaxWidth is not positive.
                        if (renderedCount == 0)
                        {
                            if (column.Gc_Width > 0)
                                cellStyles.Add($"width:{column.Gc_Width}px");

                            if (column.Gc_MaxWidth > 0)
                                cellStyles.Add($"max-width:{column.Gc_MaxWidth}px");
                            else
                                cellStyles.Add($"max-width:{column.Gc_Width}px");

                            if (column.Gc_MinWidth > 0)
                                cellStyles.Add($"min-width:{column.Gc_MinWidth}px");

                            // For Fill columns, data-flex-width carries Gc_MinWidth. Elsewhere it
                            // stays empty.
                            if (column.Flex == "Fill")
                                flexWidth = $"{column.Gc_MinWidth}";
                        }

                        // CellRendering runs inline for each visible cell. Its Class, Style and
                        // CellContents are copied back onto cellState, and the Class goes onto the
                        // content div, not the td.
                        if (CellRendering != null)
                        {
                            var cellArgs = new JalveTec.RsComponent.CellEventArgs();
                            cellArgs.CellState = cellState;
                            cellArgs.CellState.Column = column;
                            cellArgs.RowState = rowState;
                            cellArgs.Column = column;
                            cellArgs.Item = rowState.Item;
                            CellRendering(cellArgs);
                            cellState.Class = cellArgs.Class;
                            cellState.Style = cellArgs.Style;
                            cellState.CellContents = cellArgs.CellContents;
                        }

                        if (!cellState.Class.IsNullOrEmpty())
                            contentClasses.Add(cellState.Class);

                        builder.OpenElement(103, "td");
                        builder.AddAttribute(104, "class", cellClasses.ItemJoin(" "));
                        builder.AddAttribute(105, "style", cellStyles.ItemJoin(";"));
                        builder.AddAttribute(106, "data-cell-index", cellIndex);
                        builder.AddAttribute(107, "data-col-item-index", colItemIndex);
                        builder.AddAttribute(108, "data-flex-mode", column.Flex);
                        builder.AddAttribute(109, "data-flex-width", flexWidth);
                        builder.AddAttribute(110, "tabindex", "1");
                        builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCellClick(cellState, rowState, column)));
                        builder.AddAttribute(112, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCellDblClick(cellState, rowState, column)));

                        builder.OpenElement(113, "div");
                        builder.AddAttribute(114, "class", contentClasses.ItemJoin(" "));

                        // A column Template overrides everything else: no editor, no CellContents
                        // and no default text are drawn.
                        if (column.Template != null)
                        {
                            builder.AddContent(115, TemplateRender(column, item));
                        }
                        else
                        {
                            // Editors are emitted only for editable, writable columns. They are
                            // rendered hidden with d-none next to the display text below. Gc_Type
                            // is matched case-sensitively here, while the decimal default above
                            // lowercases it.
                            if (Editable && !column.Gc_ReadOnly)
                            {
                                string alignClass = "text-start";
                                if (column.Gc_Align?.ToLower() == "center")
                                    alignClass = "text-center";
                                else if (column.Gc_Align?.ToLower() == "right")
                                    alignClass = "text-end";

                                if (column.Gc_Type == "Text")
                                {
                                    builder.OpenElement(116, "div");
                                    builder.AddAttribute(117, "class", "rx-grid-cell-editor d-none");
                                    // data-org-value keeps the value as rendered, while the
                                    // input's onchange commits the raw browser string through
                                    // OnCellValueChanged.
                                    builder.AddAttribute(118, "data-org-value", value);
                                    builder.OpenElement(119, "input");
                                    builder.AddAttribute(120, "type", "text");
                                    builder.AddAttribute(121, "value", value);
                                    builder.AddAttribute(122, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnCellValueChanged(e.Value, column, item)));
                                    builder.AddAttribute(123, "class", "rx-grid-cell-control text-control form-control w-100 h-100 border-0 bg-transparent " + alignClass);
                                    builder.CloseElement();
                                    builder.CloseElement();
                                }
                                else if (column.Gc_Type == "ComboBox")
                                {
                                    // The visible box shows the code name looked up by group and
                                    // code value. The hidden input holds the code value, and its
                                    // onchange commits. data-is-selected records whether the
                                    // current value matched a code.
                                    GroupCodeItem codeItem = null;
                                    string isSelected = "false";
                                    if (column.Gc_Code_IsCodeBind)
                                    {
                                        codeItem = AppCommon.CodeItems.Where(x => x.GroupCode == column.Gc_Code_Value).Where(x => x.CodeValue == $"{value}").FirstOrDefault();
                                        if (codeItem != null)
                                            isSelected = "true";
                                    }

                                    builder.OpenElement(124, "div");
                                    builder.AddAttribute(125, "class", "rx-grid-cell-editor autocomplete d-none");
                                    builder.AddAttribute(126, "data-control-type", "combobox");
                                    builder.AddAttribute(127, "data-org-code-value", value);
                                    builder.AddAttribute(128, "data-org-code-name", codeItem?.CodeName);
                                    builder.OpenElement(129, "div");
                                    builder.AddAttribute(130, "class", "d-flex h-100 w-100");
                                    builder.OpenElement(131, "div");
                                    builder.AddAttribute(132, "class", "flex-grow-1");
                                    builder.OpenElement(133, "input");
                                    builder.AddAttribute(134, "type", "text");
                                    builder.AddAttribute(135, "value", codeItem?.CodeName);
                                    builder.AddAttribute(136, "data-is-selected", isSelected);
                                    builder.AddAttribute(137, "class", "rx-grid-cell-control text-control form-control w-100 h-100 border-0 bg-transparent");
                                    builder.CloseElement();
                                    builder.OpenElement(139, "input");
                                    builder.AddAttribute(140, "type", "hidden");
                                    builder.AddAttribute(141, "value", value);
                                    builder.AddAttribute(142, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnCellValueChanged(e.Value, column, item)));
                                    builder.AddAttribute(143, "class", "value-control bg-primary");
                                    builder.CloseElement();
                                    builder.CloseElement();
                                    builder.AddMarkupContent(145, "<div class=\"cursor-point h-20px align-self-center\" role=\"button\"><i class=\"fa-solid fa-xmark\"></i></div>");
                                    builder.CloseElement();
                                    builder.CloseElement();
                                }
                                else if (column.Gc_Type == "SearchItem")
                                {
                                    // SearchItem shows TargetDisplayField and keeps the stored
                                    // value in the hidden input. The clear tool is marked
                                    // data-control-type clear-item.
                                    object displayName = EntityHelper.GetPropValue(item, column.TargetDisplayField);
                                    object codeValue = value;

                                    builder.OpenElement(146, "div");
                                    builder.AddAttribute(147, "class", "rx-grid-cell-editor searh-item d-none");
                                    builder.AddAttribute(148, "data-control-type", "searchitem");
                                    builder.AddAttribute(149, "data-org-code-value", codeValue);
                                    builder.AddAttribute(150, "data-org-code-name", displayName);
                                    builder.OpenElement(151, "div");
                                    builder.AddAttribute(152, "class", "d-flex h-100 w-100");
                                    builder.OpenElement(153, "div");
                                    builder.AddAttribute(154, "class", "flex-grow-1");
                                    builder.OpenElement(155, "input");
                                    builder.AddAttribute(156, "type", "text");
                                    builder.AddAttribute(157, "value", displayName);
                                    builder.AddAttribute(158, "class", "rx-grid-cell-control text-control form-control w-100 h-100 border-0 bg-transparent");
                                    builder.CloseElement();
                                    builder.OpenElement(160, "input");
                                    builder.AddAttribute(161, "type", "hidden");
                                    builder.AddAttribute(162, "value", codeValue);
                                    builder.AddAttribute(163, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnCellValueChanged(e.Value, column, item)));
                                    builder.AddAttribute(164, "class", "value-control bg-primary");
                                    builder.CloseElement();
                                    builder.CloseElement();
                                    builder.AddMarkupContent(166, "<div class=\"cursor-point h-20px align-self-center rx-grid-cell-tool\" data-control-type=\"clear-item\" role=\"button\"><i class=\"fa-solid fa-xmark\"></i></div>");
                                    builder.CloseElement();
                                    builder.CloseElement();
                                }
                                else if (column.Gc_Type == "SelectItem")
                                {
                                    // SelectItem reads TargetModelField as an ItemMaster to show
                                    // its ItemName. Unlike the other editors, its hidden input has
                                    // no onchange handler. SelectItemMaster is the invokable that
                                    // writes this column's fields.
                                    var itemMaster = EntityHelper.GetPropValue(item, column.TargetModelField) as ItemMaster;
                                    object displayName = EntityHelper.GetPropValue(item, column.TargetDisplayField);
                                    object codeValue = value;

                                    builder.OpenElement(167, "div");
                                    builder.AddAttribute(168, "class", "rx-grid-cell-editor autocomplete d-none");
                                    builder.AddAttribute(169, "data-control-type", "combobox-mm");
                                    builder.AddAttribute(170, "data-org-code-value", codeValue);
                                    builder.AddAttribute(171, "data-org-code-name", displayName);
                                    builder.OpenElement(172, "div");
                                    builder.AddAttribute(173, "class", "d-flex h-100 w-100");
                                    builder.OpenElement(174, "div");
                                    builder.AddAttribute(175, "class", "flex-grow-1");
                                    builder.OpenElement(176, "input");
                                    builder.AddAttribute(177, "type", "text");
                                    builder.AddAttribute(178, "value", itemMaster?.ItemName);
                                    builder.AddAttribute(179, "data-is-selected", itemMaster != null ? "true" : "false");
                                    builder.AddAttribute(180, "class", "rx-grid-cell-control text-control form-control w-100 h-100 border-0 bg-transparent");
                                    builder.CloseElement();
                                    builder.OpenElement(182, "input");
                                    builder.AddAttribute(183, "type", "hidden");
                                    builder.AddAttribute(184, "value", codeValue);
                                    builder.AddAttribute(185, "class", "value-control bg-primary");
                                    builder.CloseElement();
                                    builder.CloseElement();
                                    builder.AddMarkupContent(187, "<div class=\"cursor-point h-20px align-self-center\" role=\"button\"><i class=\"fa-solid fa-xmark\"></i></div>");
                                    builder.CloseElement();
                                    builder.CloseElement();
                                }
                                else if (column.Gc_Type == "Decimal")
                                {
                                    builder.OpenElement(188, "div");
                                    builder.AddAttribute(189, "class", "rx-grid-cell-editor d-none");
                                    // The decimal editor starts from displayValue, the value after
                                    // Gc_DataFormat is applied, rather than from the raw value.
                                    builder.AddAttribute(190, "data-org-value", displayValue);
                                    builder.AddAttribute(191, "data-control-deicmal-length", "0");
                                    builder.AddAttribute(192, "data-control-type", "decimal");
                                    builder.OpenElement(193, "input");
                                    builder.AddAttribute(194, "type", "text");
                                    builder.AddAttribute(195, "value", displayValue);
                                    builder.AddAttribute(196, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnCellValueChanged(e.Value, column, item)));
                                    builder.AddAttribute(197, "class", "rx-grid-cell-control text-control form-control w-100 h-100 border-0 bg-transparent " + alignClass);
                                    builder.CloseElement();
                                    builder.CloseElement();
                                }
                                else if (column.Gc_Type == "DateTime")
                                {
                                    // Dates are edited as yyyy-MM-dd text. A null value formats to
                                    // an empty string, and an empty commit becomes null for
                                    // DateTime? properties in OnCellValueChanged.
                                    string dateText = string.Format("{0:yyyy-MM-dd}", value);

                                    builder.OpenElement(198, "div");
                                    builder.AddAttribute(199, "class", "rx-grid-cell-editor d-none");
                                    builder.AddAttribute(200, "data-org-value", dateText);
                                    builder.AddAttribute(201, "data-control-type", "datetime");
                                    builder.OpenElement(202, "input");
                                    builder.AddAttribute(203, "type", "text");
                                    builder.AddAttribute(204, "value", dateText);
                                    builder.AddAttribute(205, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnCellValueChanged(e.Value, column, item)));
                                    builder.AddAttribute(206, "class", "rx-grid-cell-control text-control form-control w-100 h-100 border-0 bg-transparent " + alignClass);
                                    builder.CloseElement();
                                    builder.CloseElement();
                                }
                            }

                            // CellContents from CellRendering is inserted as a MarkupString, so
                            // the handler supplies HTML rather than plain text. It takes
                            // precedence over the bound value.
                            if (!cellState.CellContents.IsNullOrEmpty())
                            {
                                builder.OpenElement(207, "span");
                                builder.AddAttribute(208, "class", "text-truncate");
                                builder.AddContent(209, (MarkupString)cellState.CellContents);
                                builder.CloseElement();
                            }
                            else if (value != null)
                            {
                                object text = value;
                                // For code-bound columns, the shown text is the code name. When no
                                // code matches, the text is null and the span is empty.
                                if (column.Gc_Code_IsCodeBind)
                                {
                                    var codeItem = AppCommon.CodeItems.Where(x => x.GroupCode == column.Gc_Code_Value).Where(x => x.CodeValue == $"{value}").FirstOrDefault();
                                    text = codeItem?.CodeName;
                                }
                                else if (column.Gc_Type == "SearchItem")
                                {
                                    text = EntityHelper.GetPropValue(item, column.TargetDisplayField);
                                }
                                else if (column.Gc_Type == "SelectItem")
                                {
                                    text = EntityHelper.GetPropValue(item, column.TargetDisplayField);
                                }

                                if (!column.Gc_DataFormat.IsNullOrEmpty())
                                {
                                    string format = "{0:" + column.Gc_DataFormat + "}";
                                    text = string.Format(format, text);
                                }

                                // A Boolean column shows a check icon for true and an empty span
                                // for false. A non-bool value in such a column falls through to
                                // the plain text branch.
                                if (column.Gc_Type == "Boolean" && value is bool isChecked)
                                {
                                    if (isChecked)
                                        builder.AddMarkupContent(210, "<span class=\"text-truncate\"><i class=\"fa-solid fa-check\"></i></span>");
                                    else
                                        builder.AddMarkupContent(211, "<span class=\"text-truncate\"></span>");
                                }
                                else
                                {
                                    builder.OpenElement(215, "span");
                                    builder.AddAttribute(216, "class", "text-truncate");
                                    builder.AddContent(217, text);
                                    builder.CloseElement();
                                }
                            }
                        }

                        builder.CloseElement();
                        builder.CloseElement();

                        // prevCellMerged is updated for every visible column, including those
                        // without merging enabled, which reset it to false.
                        prevCellMerged = isMerged;
                        renderedColumns.Add(column);
                        cellIndex++;
                    }
                }

                builder.CloseElement();
                renderedCount++;

                // Only the first rendered row of each render schedules this call, 100 ms later on
                // a pool thread. The call is not awaited.
                if (isFirstRender)
                {
                    isFirstRender = false;
                    _ = Task.Run(async () =>
                    {
                        await Task.Delay(100);
                        await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rxgrid.headerResize", ID);
                    });
                }
            }

            rowIndex++;
            // Off-page items clear prevRenderedItem, so merging compares only against rows
            // actually drawn.
            prevRenderedItem = inPage ? item : null;

            // Subtotals accumulate for every item in the source, on the page or not. TryParse
            // leaves 0 on failure, so a value like "n/a" adds nothing.
            if (ColumnsSource != null)
            {
                foreach (var column in ColumnsSource.ToList())
                {
                    if (column.Gc_Hide)
                        continue;

                    object cellValue = EntityHelper.GetPropValue(item, column.FieldName);
                    if (column.SumFunctionType == "Sum")
                    {
                        var cellData = extraData.First(x => x.Column == column);
                        decimal.TryParse(cellValue?.ToString(), out decimal num);
                        cellData.SubSum += num;
                    }
                }
            }

            prevItem = item;

            // The final subtotal row closes the last run only when the last item is on the current
            // page.
            if (hasSubSum.GetValueOrDefault() && isLast && inPage)
            {
                builder.AddContent(218, SubSumCellRender(extraData, ColumnsSource));
            }
        }

        // The total row appears only on the last page. With Total 45 and page size 20, that is
        // page 3. Without the pager, page 1 is also the last page for up to 100000 rows.
        if (hasTotalSum.GetValueOrDefault() && PageIndex == TotalPageCount)
        {
            var renderedColumns = new List<EntityFieldDetail>();
            var rowStyles = new List<string>();
            var rowClasses = new List<string>();
            rowStyles.Add($"height:{RowHeight}px");
            rowClasses.Add("rx-row-totsum");

            builder.OpenElement(219, "tr");
            builder.AddAttribute(220, "class", rowClasses.ItemJoin(" "));
            builder.AddAttribute(221, "style", rowStyles.ItemJoin(";"));

            foreach (var column in ColumnsSource.ToList())
            {
                if (column.Gc_Hide)
                    continue;

                // Sum columns show TotalSum, and other columns show their TotalSumText label,
                // formatted with Gc_DataFormat when one is set.
                var cellData = extraData.First(x => x.Column == column);
                object contents = cellData.TotalSumContents;

                var contentClasses = new List<string>();
                var cellClasses = new List<string>();
                var cellStyles = new List<string>();

                cellClasses.Add("rx-grid-cell");
                cellClasses.Add("rx-grid-total-cell");
                contentClasses.Add("rx-grid-cell-content");
                contentClasses.Add(_GetContentCss(column));

                if (column.Gc_Fix)
                {
                    cellClasses.Add("rx-grid-cell-fix");
                    int left = renderedColumns.Sum(x => x.Gc_Width);
                    cellStyles.Add($"left:{left}px");
                }
                if (column.Gc_Width > 0)
                    cellStyles.Add($"max-width:{column.Gc_Width}px");
                if (column.Gc_MinWidth > 0)
                    cellStyles.Add($"min-width:{column.Gc_MinWidth}px");

                builder.OpenElement(222, "td");
                builder.AddAttribute(223, "class", cellClasses.ItemJoin(" "));
                builder.AddAttribute(224, "style", cellStyles.ItemJoin(";"));
                builder.OpenElement(225, "div");
                builder.AddAttribute(226, "class", contentClasses.ItemJoin(" "));
                if (contents != null)
                {
                    if (!column.Gc_DataFormat.IsNullOrEmpty())
                    {
                        string format = "{0:" + column.Gc_DataFormat + "}";
                        contents = string.Format(format, contents);
                    }
                    builder.OpenElement(227, "span");
                    builder.AddContent(228, contents);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                renderedColumns.Add(column);
            }

            builder.CloseElement();
        }

        // Scheduled on every render, after all rows are emitted, with a 400 ms delay.
        _ = Task.Run(async () =>
        {
            await Task.Delay(400);
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rxgrid.headerResize", ID);
        });
    };

    /// <summary>
    /// Maps Gc_Align to a flex justification class with a leading space. The match is
    /// case-sensitive, so "Center" and "Right" apply but "center" gives no class.
    /// </summary>
    string _GetContentCss(EntityFieldDetail col)
    {
        string css = string.Empty;
        if (col.Gc_Align == "Center")
            css += " justify-content-center";
        else if (col.Gc_Align == "Right")
            css += " justify-content-end";
        return css;
    }

    /// <summary>
    /// Counts the drawn source, so the pager and page bounds follow the filtered list while
    /// searching.
    /// </summary>
    int Total
    {
        get
        {
            var source = IsFilterMode ? FilterItemsSource?.AsEnumerable() : ItemsSource;
            if (source != null)
                return source.Count();
            else
                return 0;
        }
    }

    /// <summary>
    /// With PageIndex 3 and page size 20, the start is 40. Page 0 or below clamps to 0.
    /// </summary>
    int PageStartIndex
    {
        get
        {
            return Math.Max((PageIndex - 1) * _PageSize, 0);
        }
    }

    /// <summary>
    /// With Total 45, page 3 spans positions 40 to 44. With Total 0, the end is -1, so no row is on
    /// any page.
    /// </summary>
    int PageEndIndex
    {
        get
        {
            return Math.Min(PageStartIndex + _PageSize - 1, Total - 1);
        }
    }

    /// <summary>
    /// Renders one subtotal row. It reads each visible column's first extraData entry and zeroes
    /// its SubSum in the same pass, so drawing the row also resets the running sums for the next
    /// run.
    /// </summary>
    RenderFragment SubSumCellRender(List<CellExtraData> cellExtraData, IEnumerable<EntityFieldDetail> columnSource) => builder =>
    {
        var rowStyles = new List<string>();
        var rowClasses = new List<string>();
        rowClasses.Add("rx-row-subsum");
        rowStyles.Add($"height:{RowHeight}px");

        var renderedColumns = new List<EntityFieldDetail>();

        builder.OpenElement(229, "tr");
        builder.AddAttribute(230, "class", rowClasses.ItemJoin(" "));
        builder.AddAttribute(231, "style", rowStyles.ItemJoin(";"));

        if (columnSource != null)
        {
            foreach (var column in columnSource)
            {
                if (column.Gc_Hide)
                    continue;

                var cellData = cellExtraData.First(x => x.Column == column);
                // Sum columns show the accumulated SubSum, and other columns show their SubSumText
                // label.
                object contents = cellData.SubSumContents;
                cellData.SubSum = 0m;

                var contentClasses = new List<string>();
                var cellClasses = new List<string>();
                var cellStyles = new List<string>();

                cellClasses.Add("rx-grid-cell");
                contentClasses.Add("rx-grid-cell-content");
                contentClasses.Add(_GetContentCss(column));

                if (column.Gc_Fix)
                {
                    cellClasses.Add("rx-grid-cell-fix");
                    int left = renderedColumns.Sum(x => x.Gc_Width);
                    cellStyles.Add($"left:{left}px");
                }
                if (column.Gc_Width > 0)
                    cellStyles.Add($"max-width:{column.Gc_Width}px");
                if (column.Gc_MinWidth > 0)
                    cellStyles.Add($"min-width:{column.Gc_MinWidth}px");

                builder.OpenElement(232, "td");
                builder.AddAttribute(233, "class", cellClasses.ItemJoin(" "));
                builder.AddAttribute(234, "style", cellStyles.ItemJoin(";"));
                builder.OpenElement(235, "div");
                builder.AddAttribute(236, "class", contentClasses.ItemJoin(" "));
                if (contents != null)
                {
                    if (!column.Gc_DataFormat.IsNullOrEmpty())
                    {
                        string format = "{0:" + column.Gc_DataFormat + "}";
                        contents = string.Format(format, contents);
                    }
                    builder.OpenElement(237, "span");
                    builder.AddContent(238, contents);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                renderedColumns.Add(column);
            }
        }

        builder.CloseElement();
    };

    /// <summary>
    /// Invokes the column's template with the row item as its argument.
    /// </summary>
    RenderFragment TemplateRender(EntityFieldDetail column, object item)
    {
        var template = column.Template;
        return template(item);
    }

    public static List<GroupCodeItem> CodeItems { get; set; }

    [Parameter] public IEnumerable<dynamic> ItemsSource { get; set; }
    [Parameter] public List<dynamic> FilterItemsSource { get; set; }
    /// <summary>The rows the grid draws, whose positions the row indexes give: the filtered list while searching.</summary>
    private IEnumerable<dynamic> DrawnItemsSource => IsFilterMode ? FilterItemsSource ?? ItemsSource : ItemsSource;
    [Parameter] public string Width { get; set; }

    /// <summary>
    /// Returns PageSize when paging is on and 100000 otherwise. The setter writes straight through
    /// to the PageSize parameter.
    /// </summary>
    int _PageSize
    {
        get
        {
            if (UsePager)
                return PageSize;
            else
                return 100000;
        }
        set
        {
            PageSize = value;
        }
    }

    [Parameter] public bool UseKeyCurosr { get; set; }
    [Parameter] public bool Editable { get; set; }
    [Parameter] public bool IsShowExportExcel { get; set; }
    [Parameter] public string Class { get; set; }






    /// <summary>
    /// Rounds up the page count. For example, 45 rows at 20 per page give 2.25, which becomes 3. An
    /// empty source gives 0.
    /// </summary>
    int TotalPageCount
    {
        get
        {
            double pages = (double)Total / _PageSize;

            return (int)Math.Ceiling(pages);
        }
    }


    /// <summary>
    /// Yields once, then asks for a render. ColumnBind and DataBind do the same thing.
    /// </summary>
    public async Task ColumnBind()
    {
        await Task.Yield();
        StateHasChanged();
    }
    public async Task DataBind()
    {
        await Task.Yield();
        StateHasChanged();
    }

    /// <summary>
    /// Joins the Width and Height parameters into the container style. A null Width gives
    /// width:;height:500px with the default height.
    /// </summary>
    string ContainerStyle
    {
        get
        {
            return "width:" + Width + ";height:" + Height;
        }
    }


    string HeaderStyle
    {
        get
        {
            return "";
        }
    }


    Telerik.Blazor.Components.TelerikPager Pager { get; set; }

    void RowMouseEnter(MouseEventArgs e)
    {

    }

    void RowMouseLeave(MouseEventArgs e)
    {

    }



    /// <summary>
    /// These EventCallbacks are awaited from the click handlers. The two Action delegates below run
    /// synchronously while the render tree is being built.
    /// </summary>
    [Parameter] public EventCallback<RowEventArgs> RowClicked { get; set; }
    [Parameter] public EventCallback<CellEventArgs> CellClicked { get; set; }
    [Parameter] public EventCallback<CellEventArgs> CellDblClicked { get; set; }

    [Parameter] public Action<RowEventArgs> RowRendering { get; set; }
    [Parameter] public Action<CellEventArgs> CellRendering { get; set; }


    /// <summary>
    /// Called synchronously right after a value is written into a row item, with both the old and
    /// new values.
    /// </summary>
    [Parameter] public Action<CellEventArgs> CellValueChanged { get; set; }


    /// <summary>
    /// Used for error toasts and for the item search popup.
    /// </summary>
    [CascadingParameter]
    public BaseLayout Layout
    {
        get; set;
    }

    /// <summary>
    /// On the first render only, a DotNetObjectReference to this grid is handed to rxgrid.init
    /// along with the grid ID. The [JSInvokable] instance methods are reachable through that
    /// reference.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await Task.Delay(0);
            var objRef = DotNetObjectReference.Create(this);

            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rxgrid.init", ID, objRef);
        }
    }

    /// <summary>
    /// Called from script outside the renderer's context, so the render is marshalled through
    /// InvokeAsync.
    /// </summary>
    [JSInvokable("refresh")]
    public async void Refresh()
    {
        Console.WriteLine("rxgrid.refresh");
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Same resize call as after rendering, but with an extra true argument.
    /// </summary>
    public async void LayoutUpdate()
    {
        await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rxgrid.headerResize", ID, true);
    }


    //ItemMaster를 코드아이템으로 변환하는 함수
    List<dynamic> ConvertItemMasterToColumnSource()
    {
        // Wraps each item master as a CellCodeItem, using its name, code and ID.
        var ItemMasterList = AppMD.GetItemMaster();
        List<dynamic> items = new List<dynamic>();
        foreach (var item in ItemMasterList)
        {
            items.Add(new JalveTec.RsComponent.CellCodeItem
            {
                CodeName = item.ItemName,
                CodeValue = item.ItemCode,
                CodeID = item.ItemID
            });
        }
        return items;

    }

    /// <summary>
    /// Supplies the options for a column's editor. The order of checks is: a SelectItem column
    /// without CodeItems gets the item master list, CodeItems are copied next, then code-bound
    /// columns read their group from AppCommon.CodeItems. Any other column returns null.
    /// </summary>
    [JSInvokable("getColumnCodes")]
    public async Task<List<dynamic>> GetColumnCodeItems(int col_idx)
    {
        

        Console.WriteLine("GetColumnCodeItems {0} , {1}"
        , col_idx, ColumnsSource?.ToList().Count());

        await Task.Delay(0);
        // col_idx indexes the full column list, hidden columns included, matching
        // data-col-item-index.
        var column = ColumnsSource?.ToList()[col_idx];
        var items = new List<dynamic>();

        if (column.Gc_Type == "SelectItem" && column.CodeItems == null)
        {
            return ConvertItemMasterToColumnSource();
        }

        if (column.CodeItems != null)
        {          

            foreach (var item in column.CodeItems)
            {
                items.Add(new JalveTec.RsComponent.CellCodeItem
                {
                    CodeName = item.CodeName,
                    CodeValue = item.CodeValue
                });
            }

            return items;
        }
        else if (column.Gc_Code_IsCodeBind && !string.IsNullOrEmpty(column.Gc_Code_Value))
        {

            var gc_codes = AppCommon.CodeItems.Where(x => x.GroupCode == column.Gc_Code_Value).ToList();

            foreach (var item in gc_codes)
            {
                items.Add(new JalveTec.RsComponent.CellCodeItem
                {
                    CodeName = item.CodeName,
                    CodeValue = item.CodeValue
                });
            }

            return items;
        }

        return null;
    }


    [JSInvokable("setSelectedRow")]
    public async void SelectRow(int row_idx)
    {

        await Task.Delay(0);
        // With selection mode None, the call does nothing and raises no RowClicked.
        if (SelectionMode == RxGridSelectionMode.None)
            return;

        var row_data = new JalveTec.RsComponent.RowStateData();

        // row_idx indexes the drawn source (the filtered list while searching), and RowIndex here
        // is the item position rather than the page-relative row index.
        row_data.Item = DrawnItemsSource.ToList()[row_idx];
        row_data.RowIndex = row_idx;

        // SingleRow keeps at most one entry. In other modes entries are only added, so selecting
        // the same row twice stores it twice.
        if (SelectionMode == RxGridSelectionMode.SingleRow)
        {
            SelectedRows.Clear();
        }

        SelectedRows.Add(row_data);

        if (RowClicked.HasDelegate)
        {
            var args = new JalveTec.RsComponent.RowEventArgs();

            args.RowState = row_data;

            await RowClicked.InvokeAsync(args);
        }


        StateHasChanged();
    }

    /// <summary>
    /// Same selection logic as SelectRow, but the row state comes from the clicked row, with
    /// RowIndex as the row's position in the drawn source.
    /// </summary>
    async void OnRowClick(JalveTec.RsComponent.RowStateData row_data)
    {
        if (SelectionMode == RxGridSelectionMode.None)
            return;

        if (SelectionMode == RxGridSelectionMode.SingleRow)
        {
            SelectedRows.Clear();
        }

        SelectedRows.Add(row_data);

        if (RowClicked.HasDelegate)
        {
            var args = new JalveTec.RsComponent.RowEventArgs();

            args.RowState = row_data;

            await RowClicked.InvokeAsync(args);
        }

        StateHasChanged();
    }

    /// <summary>
    /// Cell selection keeps exactly one cell and does not depend on SelectionMode.
    /// </summary>
    async void OnCellClick(JalveTec.RsComponent.CellStateData cell_data, JalveTec.RsComponent.RowStateData row_data, EntityFieldDetail column)
    {
        SelectedColumns.Clear();
        SelectedColumns.Add(cell_data);

        if (CellClicked.HasDelegate)
        {
            var args = new JalveTec.RsComponent.CellEventArgs();
            args.CellState = cell_data;
            args.RowState = row_data;
            args.Column = column;
            args.Item = row_data.Item;

            await CellClicked.InvokeAsync(args);
        }

        StateHasChanged();
    }

    /// <summary>
    /// Same as OnCellClick, but it raises CellDblClicked instead.
    /// </summary>
    async void OnCellDblClick(JalveTec.RsComponent.CellStateData cell_data, JalveTec.RsComponent.RowStateData row_data, EntityFieldDetail column)
    {
        SelectedColumns.Clear();
        SelectedColumns.Add(cell_data);

        if (CellDblClicked.HasDelegate)
        {
            var args = new JalveTec.RsComponent.CellEventArgs();
            args.CellState = cell_data;
            args.RowState = row_data;
            args.Column = column;
            args.Item = row_data.Item;

            await CellDblClicked.InvokeAsync(args);
        }

        StateHasChanged();
    }


    /// <summary>
    /// Writes an editor's committed value into the row item's FieldName and re-renders. It then
    /// reports the old and new values through CellValueChanged. Any exception becomes an error
    /// toast.
    /// </summary>
    void OnCellValueChanged(object value, EntityFieldDetail column, object row_item)
    {

        try
        {


            Console.WriteLine("CellValueChanged, {0}, {1}, {2}", value, column.FieldName, row_item);



            object old_value = EntityHelper.GetPropValue(row_item, column.FieldName);
            if (value != old_value)
            {
                var curProp = EntityHelper.GetProp(row_item, column?.FieldName);
                // An empty string committed to a DateTime? property is turned into null. Other
                // values are passed on as they came from the browser.
                if (curProp.PropertyType == typeof(DateTime?) && value is string && (string)value == "")
                {
                    value = null;
                }

                EntityHelper.SetPropValue(row_item, column.FieldName, value);
                // The grid re-renders before the callback runs, so the handler sees the row
                // already updated.
                StateHasChanged();

                if (CellValueChanged != null)
                {
                    var args = new JalveTec.RsComponent.CellEventArgs();
                    args.CellValueState = new JalveTec.RsComponent.CellValueState()
                    {
                        OldValue = old_value,
                        NewValue = value,
                        RowItem = row_item,
                        Column = column,
                    };
                    args.Column = column;
                    args.Item = row_item;

                    CellValueChanged(args);
                }
            }
        }
        catch (Exception ex)
        {
            Layout?.ShowToast2("데이터오류", ex.Message, JalveTec.RsComponent.RsToastType.Error);
        }
    }

    /// <summary>
    /// Clears a cell at script's request. For searchitem and selectitem columns, only
    /// TargetModelField is cleared and the method returns without re-rendering. Every other column
    /// type has FieldName set to null.
    /// </summary>
    void OnCellClearValue(EntityFieldDetail column, object row_item)
    {
        try
        {
            object value = null;
            var InputTypes = new string[] { "searchitem", "selectitem" };
            // The list is lowercase and Gc_Type is lowercased, so SearchItem and SelectItem both
            // match.
            if (InputTypes.Contains(column.Gc_Type.ToLower()))
            {

                object old_value = EntityHelper.GetPropValue(row_item, column.TargetModelField);
                EntityHelper.SetPropValue(row_item, column.TargetModelField, value);

                if (CellValueChanged != null)
                {
                    var args = new JalveTec.RsComponent.CellEventArgs();
                    args.CellValueState = new JalveTec.RsComponent.CellValueState()
                    {
                        OldValue = old_value,
                        NewValue = value,
                        RowItem = row_item,
                        Column = column,
                    };
                    args.Column = column;
                    args.Item = row_item;

                    CellValueChanged(args);
                }

                return;
            }

            Console.WriteLine("CellValueChanged, {0}, {1}, {2}", value, column.FieldName, row_item);


            object _old_value = EntityHelper.GetPropValue(row_item, column.FieldName);

            if (value != _old_value)
            {
                EntityHelper.SetPropValue(row_item, column.FieldName, value);
                StateHasChanged();

                if (CellValueChanged != null)
                {
                    var args = new JalveTec.RsComponent.CellEventArgs();
                    args.CellValueState = new JalveTec.RsComponent.CellValueState()
                    {
                        OldValue = _old_value,
                        NewValue = value,
                        RowItem = row_item,
                        Column = column,
                    };
                    args.Column = column;
                    args.Item = row_item;

                    CellValueChanged(args);
                }
            }

        }
        catch (Exception ex)
        {
            Layout.ShowToast2("데이터오류", ex.Message, JalveTec.RsComponent.RsToastType.Error);
        }
    }


    [JSInvokable("showSearchItem")]
    public async Task<JalveTec.RsComponent.RxGridPopupResult> ShowSearchItemPopup(int row_item_idx, int col_item_idx, string[] args)
    {
        // Both indexes match data-col-item-index and data-row-item-index: the column index counts
        // all columns, and the row index is the item's position in whatever source was drawn.
        var column = ColumnsSource?.ToList()[col_item_idx];
        var row_item = DrawnItemsSource?.ToList()[row_item_idx];


        // Only SearchPopupType "itemmaster", in any letter case, selects the item master popup.
        // Every other value uses Other.
        var type = JalveTec.RsComponent.RxGridPopupType.Other;
        if (column.SearchPopupType?.ToLower() == "itemmaster")
        {
            type = JalveTec.RsComponent.RxGridPopupType.ItemMasters;
        }

        // A single typed argument first tries a direct match without opening a popup. When
        // FilterItemTypes is not empty, the candidates are limited to those item types.
        if (args.Length == 1 && type == JalveTec.RsComponent.RxGridPopupType.ItemMasters)
        {
            //Validation Check
            var itemsSource = AppMD.ItemMasters;
            if (FilterItemTypes.Count > 0)
            {
                itemsSource = AppMD.ItemMasters.Where(x => FilterItemTypes.Contains(x.ItemType)).ToList();
            }
            else
            {
                itemsSource = AppMD.ItemMasters;
            }
            // The code is tried first, then the name. Both comparisons use the trimmed argument
            // and are case-sensitive.
            var find_item = itemsSource.FirstOrDefault(x => x.ItemCode == args[0].Trim());

            find_item = find_item == null ? itemsSource.FirstOrDefault(x => x.ItemName == args[0].Trim()) : find_item;

            // An ambiguous argument cancels the direct match. If either the code or the name
            // matches more than one item, the popup opens instead.
            if (itemsSource.Where(x => x.ItemCode == args[0].Trim()).Count() > 1 ||
           itemsSource.Where(x => x.ItemName == args[0].Trim()).Count() > 1)
            {
                find_item = null;

            }

            if (find_item != null)
            {

                // The whole item master goes into TargetModelField. The field named by
                // TargetValueField is copied from it into the column's own FieldName.
                if (!string.IsNullOrEmpty(column.TargetModelField))
                {
                    EntityHelper.SetPropValue(row_item, column.TargetModelField, find_item);
                }
                if (!string.IsNullOrEmpty(column.TargetValueField))
                {
                    // The old value reported to the callback is read from TargetValueField on the
                    // row item, not from FieldName.
                    dynamic old_value = EntityHelper.GetPropValue(row_item, column.TargetValueField);
                    dynamic item_val = EntityHelper.GetPropValue(find_item, column.TargetValueField);

                    EntityHelper.SetPropValue(row_item, column.FieldName, item_val);

                    if (CellValueChanged != null)
                    {
                        var cellEventArgs = new JalveTec.RsComponent.CellEventArgs();
                        cellEventArgs.CellValueState = new JalveTec.RsComponent.CellValueState()
                        {
                            OldValue = old_value,
                            NewValue = item_val,
                            RowItem = row_item,
                            Column = column,
                        };
                        cellEventArgs.Column = column;
                        cellEventArgs.Item = row_item;

                        CellValueChanged(cellEventArgs);
                    }
                }

                await InvokeAsync(StateHasChanged);



                return JalveTec.RsComponent.RxGridPopupResult.Confirmed;
            }
        }

        // The popup receives the same FilterItemTypes. Its result decides whether to write, clear
        // or leave the row.
        var res = await Layout.RxGridItemSarch(type, args, FilterItemTypes);


        if (res.Result == JalveTec.RsComponent.RxGridPopupResult.Confirmed)
        {
            if (!string.IsNullOrEmpty(column.TargetModelField))
            {
                EntityHelper.SetPropValue(row_item, column.TargetModelField, res.Item);
            }
            if (!string.IsNullOrEmpty(column.TargetValueField))
            {
                dynamic old_value = EntityHelper.GetPropValue(row_item, column.TargetValueField);
                dynamic item_val = EntityHelper.GetPropValue(res.Item, column.TargetValueField);

                EntityHelper.SetPropValue(row_item, column.FieldName, item_val);

                if (CellValueChanged != null)
                {
                    var cellEventArgs = new JalveTec.RsComponent.CellEventArgs();
                    cellEventArgs.CellValueState = new JalveTec.RsComponent.CellValueState()
                    {
                        OldValue = old_value,
                        NewValue = item_val,
                        RowItem = row_item,
                        Column = column,
                    };
                    cellEventArgs.Column = column;
                    cellEventArgs.Item = row_item;

                    CellValueChanged(cellEventArgs);
                }
            }

            await InvokeAsync(StateHasChanged);
        }
        else if (res.Result == JalveTec.RsComponent.RxGridPopupResult.Denied)
        {
            // A denied popup clears both target fields, without raising CellValueChanged and
            // without re-rendering.
            if (!string.IsNullOrEmpty(column.TargetModelField))
            {
                EntityHelper.SetPropValue(row_item, column.TargetModelField, null);
            }
            if (!string.IsNullOrEmpty(column.TargetValueField))
            {
                EntityHelper.SetPropValue(row_item, column.FieldName, null);
            }

            Console.WriteLine("rxgrid ShowSearchItemPopup  Dismissed");
        }
        else if (res.Result == JalveTec.RsComponent.RxGridPopupResult.Dismissed)
        {
            Console.WriteLine("rxgrid ShowSearchItemPopup  Dismissed");
        }

        // Dismissed leaves the row untouched and returns the result to script.
        return res.Result;
    }

    /// <summary>
    /// Writes the chosen item master into the row, looked up by ID, and copies its TargetValueField
    /// into FieldName. No CellValueChanged is raised.
    /// </summary>
    [JSInvokable("selectItemMaster")]
    public async Task SelectItemMaster(int row_item_idx, int col_item_idx, int itemId)
    {
        var column = ColumnsSource?.ToList()[col_item_idx];
        var row_item = DrawnItemsSource?.ToList()[row_item_idx];

        ItemMaster? item_master = AppMD.GetItemMaster().FirstOrDefault(x => x.ItemID == itemId);

        if (!string.IsNullOrEmpty(column.TargetModelField))
        {
            EntityHelper.SetPropValue(row_item, column.TargetModelField, item_master);
        }
        if (!string.IsNullOrEmpty(column.TargetValueField))
        {
            dynamic item_val = EntityHelper.GetPropValue(item_master, column.TargetValueField);

            EntityHelper.SetPropValue(row_item, column.FieldName, item_val);
        }

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Resolves the column and row by their data-* indexes, then hands them to OnCellClearValue.
    /// </summary>
    [JSInvokable("clearCellValue")]
    public async Task ClearCellValue(int row_item_idx, int col_item_idx)
    {
        await Task.Delay(0);
        var column = ColumnsSource?.ToList()[col_item_idx];
        var row_item = DrawnItemsSource?.ToList()[row_item_idx];

        OnCellClearValue(column, row_item);

    }


    /// <summary>
    /// Exports every column, hidden ones included, and every item of the unfiltered ItemsSource.
    /// </summary>
    public async Task ExportExcel(string file_name = "")
    {
        await RsExportExcelFile(ColumnsSource, ItemsSource, file_name);
    }


    [CascadingParameter]
    BaseLayout MainLayout { get; set; }

    
    /// <summary>
    /// Builds one DataTable column per field, fills one row per item, saves it as the first sheet
    /// with a header row, and downloads the bytes. Any exception is shown through MainLayout.
    /// </summary>
    public async Task RsExportExcelFile(IEnumerable<EntityFieldDetail> fields, IEnumerable<dynamic> items, string file_name = "")
    {
        try
        {
            var dt = new DataTable();
            List<EntityFieldDetail> FieldNames = new List<EntityFieldDetail>();
            List<string> newColumnNames = new List<string>();


            foreach (var column in fields)
            {
                string new_name = "";
                string original_name = column.ColumnGroup;

                var c_name = column.UseColumnName ? column.DisplayColumnName : column.ColumnName;

                // The header text is the group and the column name, separated by a space. For
                // example, group "Stock" and column "Qty" give "Stock Qty".
                new_name = original_name.IsNullOrEmpty() ? c_name : original_name + " " + c_name;

                int suffix = 1;
                // FieldType is resolved by its full name across loaded assemblies. Nullable names
                // that are not found fall back to decimal, bool or their underlying type (a
                // DataTable column cannot be Nullable<T>), and any other unknown name becomes string.
                Type columnType = column.FieldType != null ? FindType(column.FieldType) : null;
                if (columnType == null)
                {
                    if (column.FieldType == null)
                        columnType = typeof(string);
                    else if (column.FieldType.Contains("System.Nullable"))
                    {
                        if (column.FieldType.Contains("System.Decimal"))
                            columnType = typeof(decimal);
                        else if (column.FieldType.Contains("System.Boolean"))
                            columnType = typeof(bool);
                        else
                            columnType = Nullable.GetUnderlyingType(Type.GetType(column.FieldType) ?? typeof(object)) ?? typeof(string);

                    }
                    else
                    {
                        columnType = typeof(string);
                    }
                }
                if (column.FieldType != null && column.FieldType.Contains("System.DateTime"))
                    columnType = typeof(string);

                // Duplicate headers get a numeric suffix applied to the name so far. A second
                // "Qty" becomes "Qty_1", and if that also exists the next becomes "Qty_1_2".
                while (newColumnNames.Any(x => x == new_name))
                    new_name = $"{new_name}_{suffix++}";

                dt.Columns.Add(new_name, columnType);

                FieldNames.Add(column);
                newColumnNames.Add(new_name);
            }

            foreach (var item in items)
            {
                int j = 0;
                var dr = dt.NewRow();

                foreach (var column in FieldNames)
                {
                    object curValue = EntityHelper.GetPropValue(item, column.FieldName);

                    // Code-bound cells export the code name instead of the value. Only string
                    // values are looked up, because of the as-string cast.
                    if (column.Gc_Code_IsCodeBind)
                    {
                        string gc_value = curValue as string;
                        string group_code = column.Gc_Code_Value;
                        var code_item = JalveTec.Common.AppCommon.AppCommon.GetCodeItem(group_code, gc_value);

                        if (code_item != null)
                        {
                            curValue = code_item.CodeName;
                        }
                    }

                    // Null values are left unset, so those cells stay empty in the sheet.
                    if (curValue.IsNumber())
                    {
                        if (curValue != null)
                            dr[j] = curValue;
                    }
                    else
                    {
                        if (column.FieldType == null)
                        {
                            if (curValue != null)
                                dr[j] = curValue;
                        }
                        else
                        {

                            // DateTime values are written as yyyy-MM-dd HH:mm:ss text, which
                            // matches the string column type chosen above.
                            if (column.FieldType.Contains("System.DateTime"))
                            {
                                if (curValue is DateTime time)
                                {
                                    dr[j] = time.ToString("yyyy-MM-dd HH:mm:ss");
                                }
                                else
                                {
                                    dr[j] = curValue;
                                }
                            }
                            else
                            {
                                if (curValue != null)
                                    dr[j] = curValue;
                            }
                        }
                    }

                    j++;
                }
                dt.Rows.Add(dr);
            }



            using MemoryStream stream = new MemoryStream();
            // The third argument asks for a header row, and the sheet is named Sheet1.
            MiniExcel.SaveAs(stream, dt, true, "Sheet1");


            var fileData = stream.ToArray();
            // Without a file name, a tick count keeps successive exports distinct. With one, only
            // the date is appended. Either way the name ends in .xlsx.
            string fileName = (file_name == "" ? "excel_export_" + DateTime.Now.Ticks.ToString() : file_name + "_" + DateTime.Now.ToString("yyyyMMdd")) + ".xlsx";
            // The content type marks the download as an xlsx workbook.
            string contentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

            await DownFileService.DownloadFile(fileName, fileData, contentType);
        }
        catch (Exception ex)
        {
            MainLayout.ShowError(ex);
        }

    }

    /// <summary>
    /// Searches every non-dynamic loaded assembly for an exact full-name match. If any assembly's
    /// GetTypes throws, the whole lookup returns null, and the caller's fallback rules pick the
    /// column type.
    /// </summary>
    Type FindType(string fullName)
    {
        try
        {
            return AppDomain.CurrentDomain.GetAssemblies()
               .Where(a => !a.IsDynamic)
               .SelectMany(a => a.GetTypes())
               .FirstOrDefault(t => t != null &&
                      t.FullName.Equals(fullName));
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    //그리드 설정창 띄우기
    public void ShowFieldEditor()
    {
        Type item_type;
        string type_name = "";
        string type_fullname = "";
        // With data, the item type is the first item's runtime type. Without data, it is the
        // generic argument of the ItemsSource property, which for IEnumerable<dynamic> is object.
        if (ItemsSource.Count() > 0)
        {
            dynamic item = ItemsSource.FirstOrDefault();
            var item_prop_type = item.GetType();

            type_name = item_prop_type.Name;
            type_fullname = item_prop_type.FullName;
            item_type = item_prop_type;


        }
        else
        {
            var this_type = EntityHelper.GetProp(this, "ItemsSource").PropertyType;
            var g_type = this_type.GenericTypeArguments.First();


            type_name = g_type.Name;
            type_fullname = g_type.FullName;
            item_type = g_type;


        }



        // Template columns are left out of the settings window. When some column has a nonzero
        // EmID, the first such ID is passed along too.
        if (ColumnsSource != null && ColumnsSource.Any(x => x.EmID != 0))
            MainLayout.ShowGridSettingWnd(
            item_type
            , ID
            , ColumnsSource.Where(x => x.Template == null).ToList()
            , ColumnsSource.Where(x => x.EmID != 0).Select(x => x.EmID).FirstOrDefault()
            );
        else
            MainLayout?.ShowGridSettingWnd(item_type, ID, ColumnsSource?.Where(x => x.Template == null).ToList());

    }

    /// <summary>
    /// Ctrl+F12 anywhere inside the grid container opens the column settings window.
    /// </summary>
    void OnKeyUp(KeyboardEventArgs e)
    {
        if (e.CtrlKey && e.Code == "F12")
        {
            ShowFieldEditor();
        }
    }


    /// <summary>
    /// One search condition: the field to read, the value to compare, the condition type and the
    /// column it came from.
    /// </summary>
    public class RxGridFilter
    {
        public string Filed { get; set; }
        public object Value { get; set; }
        public Type FieldType { get; set; }
        public FilterTypes FilterType { get; set; }
        public EntityFieldDetail ColumnType { get; set; }
    }
    /// <summary>
    /// Rebuilt by _OnDataSearch on every search, with one like-filter per column.
    /// </summary>
    List<RxGridFilter> Filters = new List<RxGridFilter>();

    /// <summary>
    /// The last trimmed word searched. A repeat of the same word skips refiltering.
    /// </summary>
    string _lastWord = null;



    public string FilterWord { get; set; }

    public string DisplayFilterWord { get; set; }

    string Placeholder { get; set; } = "Filter...";
    int? SearchBoxWidth { get; set; } = 200;
    int DebounceDelay { get; set; } = 200;
    /// <summary>
    /// The moment the debounce worker waits for. Each key press moves it 0.5 s ahead.
    /// </summary>
    public DateTime SearchTime { get; set; }


    /// <summary>
    /// Set while a debounce worker runs, so further key presses only push SearchTime forward.
    /// </summary>
    public bool IsBusyWorker { get; set; }

    /// <summary>
    /// Generated once per instance and used as the container id and as the key passed to every
    /// rxgrid script call.
    /// </summary>
    public string ID { get; set; } = "rx-grid-" + shortid.ShortId.Generate();

    [Parameter] public IEnumerable<EntityFieldDetail> ColumnsSource { get; set; } = new List<EntityFieldDetail>();
    [Parameter] public int RowHeight { get; set; } = 40;
    [Parameter] public int GroupRowHeight { get; set; } = 40;
    [Parameter] public string Height { get; set; } = "500px";
    [Parameter] public int PageIndex { get; set; } = 1;
    [Parameter] public int PageSize { get; set; } = 20;
    [Parameter] public bool UsePager { get; set; } = true;
    [Parameter] public bool UseModal { get; set; } = true;
    [Parameter] public bool IsShowSearchToolbar { get; set; } = false;
    [Parameter] public List<string> FilterItemTypes { get; set; } = new List<string>();

    /// <summary>
    /// Holds the row states of the page drawn last and is cleared at the start of each data render.
    /// </summary>
    List<JalveTec.RsComponent.RowStateData> RowStateDataList = new List<JalveTec.RsComponent.RowStateData>();

    public List<JalveTec.RsComponent.RowStateData> SelectedRows { get; set; } = new List<JalveTec.RsComponent.RowStateData>();
    public List<JalveTec.RsComponent.CellStateData> SelectedColumns { get; set; } = new List<JalveTec.RsComponent.CellStateData>();

    [Parameter] public RxGridSelectionMode SelectionMode { get; set; } = RxGridSelectionMode.None;

    [Inject] AppDataService AppDataSvc { get; set; }
    [Inject] IBlazorDownloadFileService DownFileService { get; set; }
    [Inject] JalveTec.Common.Services.CommonJSRuntime JS { get; set; }

    /// <summary>
    /// This is a debounce. Every key press pushes SearchTime 0.5 s ahead, and a single background
    /// worker polls every 50 ms until that time passes, then searches once (again if keys came
    /// meanwhile).
    /// </summary>
    private async void OnDataSearch(KeyboardEventArgs e)
    {
        // The debounce loop below compares DateTime.Now with SearchTime.
        await Task.Delay(0);
        if (IsBusyWorker)
        {
            SearchTime = DateTime.Now.AddSeconds(0.5);
            return;
        }
        else
        {
            IsBusyWorker = true;
            SearchTime = DateTime.Now.AddSeconds(0.5);
            _ = Task.Run(async () =>
            {
                try
                {
                    DateTime searched;
                    do
                    {
                        // Polls every 50 ms until no key press has moved SearchTime past the
                        // current time.
                        while (DateTime.Now < SearchTime)
                        {
                            await Task.Delay(50);
                        }
                        // If keys arrived while GridSearch ran, SearchTime has moved, and the loop
                        // waits and searches again.
                        searched = SearchTime;
                        await GridSearch();
                    } while (searched != SearchTime);
                }
                finally
                {
                    IsBusyWorker = false;
                }
            });
        }
    }

    /// <summary>
    /// A non-empty FilterWord enters filter mode and filters. An empty word leaves filter mode and
    /// re-renders with the full ItemsSource.
    /// </summary>
    private async Task GridSearch()
    {
        await Task.Delay(10);

        if (FilterWord?.Length > 0)
        {
            IsFilterMode = true;
            _OnDataSearch();
        }
        else
        {
            if (IsFilterMode)
            {
                IsFilterMode = false;
                await InvokeAsync(StateHasChanged);
            }
        }


    }

    /// <summary>
    /// Switches drawing, counting and paging between ItemsSource and FilterItemsSource.
    /// </summary>
    public bool IsFilterMode { get; set; } = false;

    private void _OnDataSearch()
    {
        try
        {
            Filters.Clear();
            var txt = FilterWord?.Trim();
            // Filters is already cleared before this return. A repeated word keeps the previous
            // FilterItemsSource, and _lastWord is not reset when the box is emptied.
            if (txt == _lastWord) return;

            _lastWord = txt;

            if (!string.IsNullOrEmpty(txt))
            {
                // Every column gets a filter, hidden ones included, so text in hidden fields can
                // match too.
                foreach (var column in ColumnsSource?.ToList())
                {
                    // Maps the stored type name to a Type. Names not listed fall back to string.
                    Type type = column.FieldType switch
                    {
                        "System.DateTime" => typeof(DateTime),
                        "System.Int32" => typeof(int),
                        "System.Nullable`1[System.DateTime]" => typeof(DateTime?),
                        "System.Nullable`1[System.Decimal]" => typeof(decimal?),
                        "System.String" => typeof(string),
                        "System.Boolean" => typeof(bool),
                        "System.Nullable`1[System.Boolean]" => typeof(bool?),
                        "System.Int64" => typeof(long),
                        "System.Nullable`1[System.Int32]" => typeof(int?),
                        "System.Decimal" => typeof(decimal),
                        _ => typeof(string)
                    };



                    Filters.Add(new RxGridFilter()
                    {
                        Filed = column.FieldName,
                        FieldType = type,
                        FilterType = Elvavo.RxControls.Data.Entity.FilterTypes.FilterLike,
                        Value = txt,
                        ColumnType = column,
                    });


                }
            }
            // Filter runs even when no filters were built, which leaves FilterItemsSource empty.
            Filter();
        }
        catch (Exception ex)
        {
            Console.WriteLine("OnDataSearch, " + ex.Message);
        }
        finally
        {
            // Runs after every search, whether filtering succeeded, failed or was skipped.
            JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsGrid.controlInit");
            HeaderReisze();

            // After filtering, a page that starts past the last matching row goes back to page 1
            // and is drawn again (the search runs off the renderer).
            if (PageStartIndex > PageEndIndex)
            {
                PageIndex = 1;
                InvokeAsync(StateHasChanged);
            }

        }

    }

    /// <summary>
    /// Refills FilterItemsSource from ItemsSource in source order and then re-renders. A list
    /// supplied by the parent is cleared and refilled in place.
    /// </summary>
    public async void Filter()
    {
        if (ItemsSource == null)
            return;
        var isUpdate = false;
        //Reset the filtered data source

        if (FilterItemsSource == null)
        {
            FilterItemsSource = new List<dynamic>();
        }
        else
        {
            FilterItemsSource.Clear();
        }

        if (Filters.Count > 0)
        {
            foreach (var item in ItemsSource)
            {


                foreach (var f in Filters)
                {
                    object item_val = EntityHelper.GetPropValue(item, f.Filed);

                    // A null property value skips only that filter. The item can still match on
                    // other columns.
                    if (item_val == null)
                        continue;

                    if (f.FilterType == Elvavo.RxControls.Data.Entity.FilterTypes.FilterLike)
                    {

                        var item_strVal = Convert.ToString(item_val);
                        // A match is a case-insensitive substring of the value's text. For
                        // example, "ab" matches "Cable". The break stops the filter loop, so a
                        // matching item is added once.
                        if (item_strVal.Contains((string)f.Value, StringComparison.OrdinalIgnoreCase))
                        {
                            if (isUpdate == false)
                                isUpdate = true;

                            FilterItemsSource.Add(item);
                            break;
                        }



                        // Code-bound columns also match on the code's display name. For example, a
                        // stored code whose name contains the word adds the item even when the
                        // code itself does not contain it.
                        if (f.ColumnType.Gc_Code_IsCodeBind)
                        {
                            var groupCodeItem = AppCommon.CodeItems.Where(x => x.GroupCode == f.ColumnType.Gc_Code_Value).Where(x => x.CodeValue == $"{item_val}").FirstOrDefault();
                            var codeNameMatches = groupCodeItem?.CodeName.IsNullOrEmpty("").Contains((string)f.Value, StringComparison.OrdinalIgnoreCase);
                            if (codeNameMatches != null && (bool)codeNameMatches)
                            {
                                if (isUpdate == false)
                                    isUpdate = true;

                                FilterItemsSource.Add(item);
                                break;
                            }


                        }
                    }
                    else if (f.FilterType == Elvavo.RxControls.Data.Entity.FilterTypes.FilterEqual)
                    {
                        // Equal 필터 형식이 가능한 형식만 체크
                        if (IsNumber(item_val))
                        {
                            // Equal filters compare numbers as double, so int 5 and decimal 5.0
                            // match.
                            double d_item_val = Convert.ToDouble(item_val);
                            double d_f_val = Convert.ToDouble(f.Value);

                            if (d_item_val == d_f_val)
                            {
                                if (isUpdate == false)
                                    isUpdate = true;

                                FilterItemsSource.Add(item);
                            }
                        }
                    }
                }

            }
        }
        // Trigger grid data rebind
        await InvokeAsync(StateHasChanged);




    }

    /// <summary>
    /// Schedules the resize call one second later on a pool thread, without awaiting it.
    /// </summary>
    public void HeaderReisze()
    {
        _ = Task.Run(async () =>
        {

            await Task.Delay(1000);
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rxgrid.headerResize", ID);
        });

    }

    /// <summary>
    /// True only for boxed built-in numeric types. A boxed nullable holding a value counts as its
    /// underlying type, while char, bool and strings of digits do not count.
    /// </summary>
    public bool IsNumber(object value)
    {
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
    /// Per-column working data for subtotal and total rows during one render.
    /// </summary>
    class CellExtraData
    {
        public int Idx { get; set; }
        public EntityFieldDetail Column { get; set; }
        public decimal SubSum { get; set; }
        public decimal TotalSum { get; set; }
        public bool IsSubSumBind { get; set; }
        public bool IsTotalSumBind { get; set; }

        /// <summary>
        /// A column counts as a sum column only when SumFunctionType is exactly "Sum".
        /// </summary>
        public bool IsSumColumn
        {
            get
            {
                if (Column?.SumFunctionType == "Sum")
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Sum columns return the decimal running sum, and other columns return their SubSumText
        /// label.
        /// </summary>
        public object SubSumContents
        {
            get
            {
                if (IsSumColumn)
                    return SubSum;
                else
                    return Column.SubSumText;
            }
        }

        public object TotalSumContents
        {
            get
            {
                if (IsSumColumn)
                    return TotalSum;
                else
                    return Column.TotalSumText;
            }
        }

        /// <summary>
        /// Splits SumFunctionFields on commas and drops empty entries without trimming, so "A, B"
        /// gives "A" and " B". It returns null when nothing is left.
        /// </summary>
        public List<string> SubSumFieldList
        {
            get
            {
                if (Column?.SumFunctionFields != null)
                {
                    var fields = Column.SumFunctionFields.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
                    if (fields.Count > 0)
                        return fields;
                }
                return null;
            }
        }
    }
}
