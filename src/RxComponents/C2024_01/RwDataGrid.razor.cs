/*
 * Drives a Blazor data grid whose behaviour is split over several partial parts: callers hand in
 * ItemsSource and Columns, and the grid keeps working copies (_ItemsSource, _ItemsSource_Filtered,
 * _ItemsSourceList, _Columns) that every bind rebuilds. Each bind goes through _DataBind, which
 * starts again from ItemsSource and applies the global text search, the per-column conditions, the
 * "in" value filters, the multi-column sort and the page cut, in that order, then rebuilds the
 * option chips. Search box, chips, header sort, filter popovers, pager, cell and row clicks and
 * key presses each change that shared state and then rebind. On first render the grid registers
 * itself with the page script under UniqueID with a DotNetObjectReference, so the script can call
 * back into MoveCursor2, ShowFieldEditor, OnRowDragEnd and OnScroll. Excel export filters and
 * sorts the full ItemsSource again, copies it into a DataTable and sends it to the browser as an
 * xlsx download.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;

using BlazorDownloadFile;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using MiniExcelLibs;

using RxMES.Core.Model.BS;
using RxMES.Core.Model.System;

using shortid;

using Elvavo.RxControls.Data.Entity;

using JalveTec.Common.AppCommon;
using JalveTec.Common.Services;
using JalveTec.RxComponents._keenthemes;
using JalveTec.RxComponents.C2024._01;
using JalveTec.Services;

namespace JalveTec.RxComponents.C2024_01
{
    public partial class RwDataGrid
    {
        private const string MaxHeight = "1000000px";
    }

    public partial class RwDataGrid
    {
        [Inject] AppDataService AppDataSvc { get; set; } = null;
        [Inject] IBlazorDownloadFileService DownFileService { get; set; } = null;
        [Inject] private NavigationManager NavManager { get; set; } = null!;
        [Inject] private CommonJSRuntime JS { get; set; }
        [Inject] private IKTTheme KTTheme { get; set; }

        private DotNetObjectReference<RwDataGrid> objRef;

        private RwPager Pager;
        private ElementReference RootElement;
        /// <summary>
        /// Set by ShowFieldEditor to the full type name of the bound rows just before the field
        /// editor window opens.
        /// </summary>
        private string ModelFullName;

        /// <summary>
        /// One run of adjacent visible columns that share a ColumnGroup name. Organize_Columns
        /// builds these runs, and Index numbers them in screen order.
        /// </summary>
        public class ColumnGroup
        {
            public string Name { get; set; }
            public int Index { get; set; }
            public List<EntityFieldDetail> _Columns { get; set; } = new List<EntityFieldDetail>();
        }

        /// <summary>
        /// Rebuilt from scratch by Organize_Columns each time a new Columns list reference arrives.
        /// </summary>
        public List<ColumnGroup> Grouped_Columns { get; set; } = new List<ColumnGroup>();

        /// <summary>
        /// Returns the live sort list, not a copy, so changes a caller makes here go straight into
        /// the next SortUpdate; DataBindAsync clears sorting through this property.
        /// </summary>
        public List<(EntityFieldDetail column, string FieldName, int sortOrder)> SortOrders { get => sortOrders; }

        /// <summary>
        /// Only empties the list. Nothing is rebound, so the rows on screen keep their order until
        /// the next DataBind or _DataBind.
        /// </summary>
        public void ClearColumnSort()
        {
            sortOrders.Clear();
        }

        /// <summary>
        /// Uses the same three-step cycle as a header click but passes reqUpdate false, so no
        /// rebind follows. Calling it twice for one field leaves that field descending, and a third
        /// call removes it.
        /// </summary>
        public void AddColumnSort(string columnName)
        {
            ApplyMultiSort(columnName, false);
        }
    }

    public partial class RwDataGrid
    {
        /// <summary>
        /// Read into _PageSize only before and at the first render; after that only the pager's
        /// size selector changes _PageSize.
        /// </summary>
        [Parameter] public int PageSize { get; set; } = 10;
        /// <summary>
        /// One-based page number. PagingUpdate sets it to 0 when there are no rows.
        /// </summary>
        [Parameter] public int CurrentPage { get; set; } = 1;

        /// <summary>
        /// Counts _ItemsSource as it stands when read. PagingUpdate reads it before _ItemsSource is
        /// cut down to one page. Example: 45 rows and _PageSize 20 give Ceiling(2.25) = 3 pages; 0
        /// rows give 0.
        /// </summary>
        public int TotalPages => (int)Math.Ceiling((double)TotalItems / _PageSize);

        /// <summary>
        /// Enumerates the sequence on every read, so a deferred sorted query runs again each time.
        /// </summary>
        public int TotalItems => _ItemsSource?.Count() ?? 0; // IEnumerable의 개수 반환

        /// <summary>
        /// Example: CurrentPage 3 and _PageSize 20 skip 40 rows and take 20. With CurrentPage 0 the
        /// Skip count is negative, and LINQ then skips nothing.
        /// </summary>
        private IEnumerable<dynamic> GetPagedData() => _ItemsSource?.Skip((CurrentPage - 1) * _PageSize).Take(_PageSize);

        /// <summary>
        /// Clamps CurrentPage against the unpaged row count and only then replaces _ItemsSource
        /// with the page slice. Example: 45 rows, size 20, CurrentPage 5 gives TotalPages 3, so the
        /// page becomes 3 and rows 41 to 45 are shown. An empty source drops the page to 0, and the
        /// next non-empty bind raises it back to 1.
        /// </summary>
        private void PagingUpdate()
        {
            PageItemCount = _ItemsSource?.Count() ?? 0;
            if (CurrentPage > TotalPages)
            {
                CurrentPage = TotalPages;
            }
            else if (CurrentPage == 0 && PageItemCount > 0)
            {
                CurrentPage = 1;
            }

            // 현재 페이지에 따라 데이터 소스를 설정
            if (UsePager) _ItemsSource = GetPagedData();
        }

        /// <summary>
        /// Pager callback. The rebind filters and sorts from ItemsSource again, so the new page is
        /// cut from the full filtered and sorted set, not from the page shown before.
        /// </summary>
        private async void OnPageSelected(int pageIndex)
        {
            CurrentPage = pageIndex;
            await _DataBind();
        }

        /// <summary>
        /// Going back to page 1 stops the old page number from pointing at a different slice of
        /// rows under the new size.
        /// </summary>
        private async void OnPageSizeChanged(int pageSize)
        {
            _PageSize = pageSize;
            CurrentPage = 1; // 페이지 크기 변경 시 첫 페이지로 이동

            await _DataBind(); // 필요 시 데이터를 다시 로드
        }

        /// <summary>
        /// Holds the filtered and sorted row count across all pages, because PagingUpdate takes it
        /// before the page cut.
        /// </summary>
        private int PageItemCount = 0;

        private List<GridOptionItem> GridOptionItems = new List<GridOptionItem>();
        private List<GridOptionItem> GridGroupOptionItems = new List<GridOptionItem>();

        /// <summary>
        /// One chip in the option toolbar or the group bar. Gubun tells OptionChanged what to undo
        /// ("Groups", "Sort", "GlobalFilter", "ColumnFilter" or "ColumnInFilter"). Target holds the
        /// field name or group key, and for filter chips Item holds the filter condition object
        /// itself so it can be removed by reference.
        /// </summary>
        public class GridOptionItem
        {
            public string Title { get; set; }
            public string Gubun { get; set; }
            public string Target { get; set; }
            public string Icon { get; set; }
            public object Item { get; set; }
        }
        private RxAutocompleted GridOption { get; set; }
        private RxAutocompleted GridGroupOption { get; set; }

        /// <summary>
        /// Rebuilds every chip from the current state on each bind, in this order: groups, sorts,
        /// the global search, typed column filters, then "in" value filters. Until GridOption
        /// exists the method returns at once, and the group bar is not updated either.
        /// </summary>
        private void UpdateGridOption()
        {
            if (GridOption == null) return;

            List<GridOptionItem> items = new List<GridOptionItem>();
            List<GridOptionItem> group_items = new List<GridOptionItem>();

            if (Groups != null && _Columns != null)
            {
                foreach (var group in Groups.ToList())
                {

                    // The chip title uses the column header text found with the trimmed key and
                    // falls back to the raw key. Target keeps the untrimmed key so Groups.Remove
                    // in OptionChanged matches the stored entry exactly.
                    string group_title = _Columns?.FirstOrDefault(x => x.FieldName == group.Trim())?.ColumnName ?? group;
                    items.Add(new GridOptionItem() { Title = group_title ?? "", Gubun = "Groups", Target = group });
                    group_items.Add(new GridOptionItem() { Title = group_title ?? "", Gubun = "Groups", Target = group });
                }
            }

            // GridGroupOption is touched only when the group bar is turned on.
            if (UseColumnGrouphBar)
            {
                GridGroupOption.SelectedItems = group_items.Cast<object>().ToList();
            }

            if (sortOrders != null)
            {
                foreach (var so in sortOrders)
                {
                    string sort_icon = "↑";
                    // Only sortOrder 1 (shown as ↑) and -1 (shown as ↓) produce a chip; any other
                    // value is skipped.
                    if (so.sortOrder == 1)
                    {
                        sort_icon = "↑";
                    }
                    else if (so.sortOrder == -1)
                    {
                        sort_icon = "↓";
                    }
                    else
                    {
                        continue;
                    }

                    items.Add(new GridOptionItem() { Title = "정렬 | " + so.column?.ColumnName + " - " + sort_icon, Gubun = "Sort", Target = so.column?.FieldName });
                }
            }

            if (!string.IsNullOrEmpty(_globalFilterString))
            {
                // This chip has no Target; OptionChanged clears the search from the Gubun alone.
                items.Add(new GridOptionItem() { Title = "검색 | \"" + _globalFilterString + "\"", Gubun = "GlobalFilter" });
            }

            if (FilterItems != null)
            {
                // Typed filters and "in" filters get different Gubun values, because removing a
                // typed filter also has to empty the column's FilterString and removing an "in"
                // filter must not.
                foreach (var so in FilterItems.Where(x => x.Condition != "in").ToList())
                {
                    items.Add(new GridOptionItem() { Title = so.Title + " 필터 · \"" + so.Condition + "\"", Gubun = "ColumnFilter", Target = so.FieldName, Item = so });
                }

                foreach (var so in FilterItems.Where(x => x.Condition == "in").ToList())
                {
                    items.Add(new GridOptionItem() { Title = so.Title + " 필터 · \"" + so.Condition + "\"", Gubun = "ColumnInFilter", Target = so.FieldName, Item = so });
                }
            }

            if (GridOption != null)
                GridOption.SelectedItems = items.Cast<object>().ToList();
        }
    }

    public partial class RwDataGrid
    {
        /// <summary>
        /// Undoes the state behind the given chip, redraws, then rebinds; the rebind rebuilds the
        /// chip list without the removed entry.
        /// </summary>
        private async Task OptionChanged(object opt)
        {
            GridOptionItem item = opt as GridOptionItem;
            if (item.Gubun == "Sort")
            {
                // If no sort has this field, FirstOrDefault returns a default tuple, the Any check
                // below finds no equal entry and nothing is removed.
                var find_item = sortOrders.FirstOrDefault(x => x.column.FieldName == item.Target);

                // sortOrders에 항목이 남아있는지 확인 후 제거
                if (sortOrders.Any(x => x == find_item))
                {
                    sortOrders.Remove(find_item);
                }
            }
            else if (item.Gubun == "ColumnFilter")
            {
                // Matches by reference, because Item is the same EntityFilterCondition object that
                // UpdateGridOption placed on the chip.
                var find_item = FilterItems.FirstOrDefault(x => x == item.Item);

                // FilterItems에 항목이 남아있는지 확인 후 제거
                if (FilterItems.Any(x => x == find_item))
                {
                    FilterItems.Remove(find_item);
                }

                // 필터링된 컬럼의 정보를 갱신
                foreach (var column in _Columns.Where(x => x.FieldName == item.Target).ToList())
                {
                    // Empties the header filter box of that column so it no longer shows the
                    // removed condition.
                    column.FilterString = string.Empty;
                }
            }
            else if (item.Gubun == "ColumnInFilter")
            {
                var find_item = FilterItems.FirstOrDefault(x => x == item.Item);

                // FilterItems에 항목이 남아있는지 확인 후 제거
                if (FilterItems.Any(x => x == find_item))
                {
                    FilterItems.Remove(find_item);
                }
            }
            else if (item.Gubun == "GlobalFilter")
            {
                _globalFilterString = string.Empty;
                // Also empties the search box text, so its value and the applied filter stay the
                // same.
                _searchState.SearchText = string.Empty;
            }
            else if (item.Gubun == "Groups")
            {
                // Removes by the exact stored key; Target was copied from Groups without trimming.
                Groups.Remove(item.Target);
            }

            await InvokeAsync(StateHasChanged);
            await _DataBind();
        }

        /// <summary>
        /// Reads the whole current selection from GridGroupOption instead of the argument, and
        /// replaces Groups with the Targets of the remaining chips in their displayed order.
        /// </summary>
        private async Task GroupOptionChanged(object opt)
        {
            var items = GridGroupOption.SelectedItems.Cast<GridOptionItem>().ToList();
            var groups = items.Select(x => x.Target).ToList();
            Groups = groups;

            await _DataBind();
        }

        /// <summary>
        /// Async void, so the caller cannot await the redraw; the overlay appears once the renderer
        /// runs StateHasChanged.
        /// </summary>
        public async void ShowLoading()
        {
            _isLoading = true;
            await UpdateLayoutAsync();
        }

        public async void HideLoading()
        {
            _isLoading = false;
            await UpdateLayoutAsync();
        }

        /// <summary>
        /// Debounce: each call cancels the delay of the call before. Example: three keys typed
        /// within 500 ms cancel the first two delays, and only the last one rebinds, 500 ms after
        /// the final key. _globalFilterString changes at once, so any other bind inside that window
        /// already uses the new text.
        /// </summary>
        private async void OnSearchTextValueChanged()
        {
            _searchState.SearchCts?.Cancel();
            _searchState.SearchCts = new CancellationTokenSource();
            _globalFilterString = _searchState.SearchText;

            try
            {
                // 일정 시간 대기 후 검색 수행 (디바운스 적용)
                await Task.Delay(500, _searchState.SearchCts.Token);

                await _DataBind();
            }
            catch (TaskCanceledException)
            {
                // 검색이 취소되었으면 아무 작업도 하지 않음
            }
        }

        /// <summary>
        /// Same debounce as typing. The text is cleared at once and the unfiltered rows come back
        /// after the delay, unless a newer search or clear cancels it.
        /// </summary>
        public async Task OnSearchTextClear()
        {
            _searchState.SearchCts?.Cancel();
            _searchState.SearchCts = new CancellationTokenSource();
            _globalFilterString = "";
            _searchState.SearchText = "";

            try
            {
                // 일정 시간 대기 후 검색 수행 (디바운스 적용)
                await Task.Delay(500, _searchState.SearchCts.Token);

                await _DataBind();
            }
            catch (TaskCanceledException)
            {
                // 검색이 취소되었으면 아무 작업도 하지 않음
            }
        }

        /// <summary>
        /// Set to true by ShowFieldEditor just before fieldEditorWindow opens.
        /// </summary>
        private bool isFieldEditorVisible = false;
        private bool isContentEditing = false;
        private RwWindow fieldEditorWindow;
        private RwDataGridFieldEditor dataGridFieldEditor;
    }

    public partial class RwDataGrid
    {
        /// <summary>
        /// Starts from the full ItemsSource, not the page on screen, so the export holds every
        /// filtered and sorted row. ToList enumerates the source only once before the filters run.
        /// </summary>
        public async Task ExportExcel(string file_name = "")
        {
            IEnumerable<dynamic> items_source = ItemsSource?.ToList().AsEnumerable();
            items_source = FilterUpdate(items_source);
            items_source = SortUpdate(items_source);

            await RsExportExcelFile(_Columns, items_source, file_name);
        }

        /// <summary>
        /// The layout is used here only to show errors from export.
        /// </summary>
        [CascadingParameter] private BaseLayout MainLayout { get; set; }

        /// <summary>
        /// Works in two passes: first it builds one DataTable column per field, with a unique
        /// header and a chosen type, then it copies each item into a row. An optional sum row
        /// follows, and the table is written as xlsx into memory and handed to the download
        /// service. A failing field is logged and skipped, so use_fields always lists the table
        /// columns in order; any other failure is shown through MainLayout.
        /// </summary>
        public async Task RsExportExcelFile(IEnumerable<EntityFieldDetail> fields, IEnumerable<dynamic> items, string file_name = "")
        {
            try
            {

                DataTable table = new DataTable();
                List<EntityFieldDetail> use_fields = new List<EntityFieldDetail>();
                // 컬럼 중복 방지를 위한 리스트
                var columnNames = new List<string>();

                foreach (var field in fields)
                {
                    try
                    {
                        var find_group_column_name = field.ColumnGroup;
                        // When the field has a ColumnGroup, the header begins with the localized
                        // group name taken from this option. If the option is missing, grp_name
                        // stays empty and the header begins with a space.
                        var group_column_name = field.OptionData?.FindValue("Local-GroupColumnName") ?? "";

                        string original_name = null;
                        if (!string.IsNullOrEmpty(group_column_name) && string.IsNullOrEmpty(original_name))
                        {
                            original_name = group_column_name;
                        }

                        string grp_name = !string.IsNullOrEmpty(original_name) ? AppDataSvc.GetLocalizedString(original_name) : "";

                        // 2) 로컬 이름 매칭
                        string col_original_name = null;
                        // A "Local-ColumnName" option wins over the plain names. Without it, the
                        // header is DisplayColumnName when UseColumnName is set, and ColumnName
                        // otherwise.
                        var col_name = field.OptionData?.FindValue("Local-ColumnName") ?? "";

                        if (!string.IsNullOrEmpty(col_name) && string.IsNullOrEmpty(col_original_name))
                        {
                            col_original_name = col_name;
                        }

                        string col_col_name = !(string.IsNullOrEmpty(col_original_name))
                                        ? AppDataSvc.GetLocalizedString(col_original_name)
                                        : (field.UseColumnName ? field.DisplayColumnName : field.ColumnName);

                        string result = find_group_column_name.IsNullOrEmpty()
                        ? col_col_name
                        : $"{grp_name} {col_col_name}";

                        string new_name = result;
                        int index = 1;

                        // 만약 new_name가 이미 있다면, 뒤에 _1, _2 등을 붙여가며 새로운 이름을 찾는다.
                        while (columnNames.Any(x => x == new_name))
                        {
                            new_name = result + "_" + index;
                            index++;
                        }

                        Type type;

                        if (field.FieldType != null)
                        {
                            // A plain full name such as "System.Decimal" resolves to its type. A
                            // nullable name such as "System.Nullable`1[[System.Decimal, ...]]"
                            // matches no defined type, because assemblies list only the open
                            // generic "System.Nullable`1", so it gets null and the text checks
                            // below decide.
                            type = FindType(field.FieldType);
                        }
                        else
                        {
                            type = null;
                        }

                        if (type == null)
                        {
                            // With no FieldType the Gc_Type setting decides: "Decimal" gives a
                            // decimal column, anything else a text column.
                            if (field.FieldType == null)
                            {
                                if (field.Gc_Type == "Decimal")
                                {
                                    type = typeof(decimal);
                                }
                                else if (field.Gc_Type == "DateTime")
                                {
                                    type = typeof(string);
                                }
                                else
                                {
                                    type = typeof(string);
                                }
                            }
                            else if (field.FieldType.Contains("System.Nullable"))
                            {
                                if (field.FieldType.Contains("System.Decimal"))
                                {
                                    type = typeof(decimal);
                                }
                                else if (field.FieldType.Contains("System.Int"))
                                {
                                    type = typeof(int);
                                }
                                else if (field.FieldType.Contains("System.Boolean"))
                                {
                                    type = typeof(bool);
                                }
                                else
                                {
                                    // Any other nullable type (double, long, ...) keeps its values as they are.
                                    type = typeof(object);
                                }
                            }
                            else
                            {
                                // Non-nullable type names that FindType cannot resolve are
                                // exported as text.
                                type = typeof(string);
                            }
                        }

                        // 날짜 컬럼은 문자열로 내보냄
                        if (field.FieldType != null)
                        {
                            // Date fields, nullable ones included, always become text columns,
                            // whatever type was resolved above; the row pass writes them as
                            // formatted strings.
                            if (field.FieldType.Contains("System.DateTime")) { type = typeof(string); }
                        }

                        table.Columns.Add(new_name, type);
                        use_fields.Add(field);
                        columnNames.Add(new_name); // 생성된 컬럼명 저장
                    }
                    catch (Exception ex)
                    {
                        ex.AppendErrorLog(-1);
                    }
                }

                foreach (var item in items)
                {
                    var row = table.NewRow();
                    for (var i = 0; i < use_fields.Count; i++)
                    {
                        var field = use_fields[i];
                        // The property is looked up on each item's own runtime type. A missing
                        // property gives null, which ends up as an empty cell.
                        object rowValue = item.GetType().GetProperty(field.FieldName)?.GetValue(item, null);
                        // Code-bound fields export the code name instead of the stored code when
                        // GetCodeItem finds one. txtValue is null when the stored value is not a
                        // string.
                        if (field.Gc_Code_IsCodeBind)
                        {
                            var txtValue = rowValue as string;
                            var group_code = field.Gc_Code_Value;

                            var codeItem = AppCommon.GetCodeItem(group_code, txtValue);
                            if (codeItem != null)
                                rowValue = codeItem.CodeName;
                        }

                        // rowValue가 decimal이라면, 포맷 문자열을 참조해 + 기호 처리
                        if (rowValue != null
                            && field.Gc_Type == "Decimal"
                            && rowValue is decimal dec
                            && !string.IsNullOrEmpty(field.Gc_DataFormat)
                            && field.Gc_DataFormat.Contains("+"))
                        {
                            // Only values above zero get an explicit "+" in front of the formatted
                            // number; zero and negatives use the format as it is. The cell value
                            // becomes a string from here on.
                            if (dec > 0)
                            {
                                rowValue = "+" + dec.ToString(field.Gc_DataFormat);
                            }
                            else
                            {
                                // 0 or 음수이면 기본 format만 적용
                                rowValue = dec.ToString(field.Gc_DataFormat);
                            }
                        }

                        // Values that StringExtensions.IsNumber accepts are stored unchanged,
                        // before any of the type-based branches below.
                        if (StringExtensions.IsNumber(rowValue))
                        {
                            row[i] = rowValue;
                        }
                        else if (field.FieldType == null)
                        {
                            row[i] = rowValue ?? DBNull.Value;
                        }
                        else
                        {
                            // A DateTime is written as "yyyy-MM-dd HH:mm:ss". A non-null value of
                            // another type is not written, so the cell keeps the DBNull default of
                            // a new row.
                            if (field.FieldType.Contains("System.DateTime"))
                            {
                                if (rowValue != null)
                                {
                                    if (rowValue is DateTime)
                                    {
                                        var rowDateValue = (DateTime)rowValue;
                                        row[i] = rowDateValue.ToString("yyyy-MM-dd HH:mm:ss");
                                    }
                                }
                                else
                                {
                                    row[i] = DBNull.Value;
                                }
                            }
                            else
                            {
                                row[i] = rowValue ?? DBNull.Value;
                            }
                        }
                    }

                    table.Rows.Add(row);
                }

                // A single column anywhere in _Columns marked "UseSum" = "Sum" adds the summary
                // row, even if that column failed and was left out of the table.
                if (_Columns.Any(x => x.OptionData.FindValue("UseSum") == "Sum"))
                {
                    var summaryRow = table.NewRow();

                    // 모든 행을 순회하며 해당 컬럼의 합계 계산
                    for (int col = 0; col < use_fields.Count; col++)
                    {
                        var field = use_fields[col];

                        string UseSum = field.OptionData.FindValue("UseSum") ?? "";
                        if (UseSum == "Sum")
                        {
                            // Each item's value is turned into text and parsed as a decimal; null
                            // or unparseable values count as 0. Example: 1.5, null, "x" and 2 sum
                            // to 3.5.
                            var sum = items.Sum(x => (decimal.TryParse(EntityHelper.GetPropValue(x, field.FieldName)?.ToString(), out decimal val) ? val : 0));

                            summaryRow[col] = sum;
                        }
                        else if (col == 0)
                        {
                            // The label goes into the first column when that column is not summed.
                            // If the column's type cannot hold text, such as a decimal column, the
                            // assignment throws and the cell is set to DBNull instead.
                            try
                            {
                                summaryRow[col] = "합계";
                            }
                            catch
                            {
                                summaryRow[col] = DBNull.Value;
                            }
                        }

                    }

                    // 테이블에 합계 행 추가
                    table.Rows.Add(summaryRow);
                }

                var memoryStream = new MemoryStream();

                // The MiniExcel SaveAs extension writes the DataTable as an xlsx workbook into the
                // stream.
                memoryStream.SaveAs(table);

                var buffer = memoryStream.ToArray();
                // With no name given, the file is "excel_export_" plus the current tick count;
                // otherwise the given name plus "_" and the date as yyyyMMdd.
                var fileName = file_name == "" ? "excel_export_" + DateTime.Now.Ticks.ToString() : file_name + "_" + DateTime.Now.ToString("yyyyMMdd");
                var contentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                await DownFileService.DownloadFile(fileName, buffer, contentType);
            }
            catch (Exception ex)
            {
                await MainLayout.ShowError(ex);
            }
        }

        /// <summary>
        /// Scans every non-dynamic loaded assembly for a type whose FullName matches exactly, and
        /// returns the first one found. Any exception while listing types gives null, so the caller
        /// falls back to its name-based rules.
        /// </summary>
        private Type FindType(string fullName)
        {
            try
            {
                return AppDomain.CurrentDomain.GetAssemblies()
                   .Where(a => !a.IsDynamic)
                   .SelectMany(a => a.GetTypes())
                   .FirstOrDefault(t => t != null && t.FullName.Equals(fullName));
            }
            catch (System.Exception)
            {
                return null;
            }
        }

    }

    public partial class RwDataGrid
    {
        /// <summary>
        /// Asks the page script to line up header and body cell widths for this grid. Binds and
        /// renders call it after the DOM has been updated.
        /// </summary>
        public async Task UICellSync()
        {
            // 그리드 너비 계산이 필요한 경우 호출
            await this.JS.InvokeVoidAsync("rwgridManager.rwgrid_cell_sync", new object[] { UniqueID });
        }

        /// <summary>
        /// Runs after a bind sets _req_column_init, before the cell sync, so column sizes are set
        /// up before the cells are matched to them.
        /// </summary>
        public async Task ColumnInit()
        {
            // 그리드 너비 계산이 필요한 경우 호출
            try
            {
                await this.JS.TryInvokeVoidAsync("rwgridManager.columns_init", new object[] { UniqueID });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The page script calls this by name. For a List&lt;T&gt; source it records T's full name:
        /// a List of Order rows gives the Order type name. For any other collection it records the
        /// collection's own type name, such as an array type ending in "[]". With no source the
        /// name is empty.
        /// </summary>
        [JSInvokable("ShowFieldEditor")]
        public async Task ShowFieldEditor()
        {
            if (UseFieldEditor)
            {
                string item_type_name = "";

                // ItemsSource의 타입을 가져오기
                if (ItemsSource != null)
                {
                    Type itemType = ItemsSource.GetType();

                    // collection에서 실제로 들어있는 항목의 타입을 찾기 위해 IEnumerable<T>의 형식을 검사
                    if (itemType.IsGenericType && itemType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        Type genericArgument = itemType.GetGenericArguments()[0]; // List<T>의 T 타입을 얻음
                        var find_type = genericArgument;
                        Console.WriteLine("ItemsSource의 타입: " + find_type.Name);

                        item_type_name = find_type.FullName;
                    }
                    else
                    {
                        var find_type = itemType;
                        Console.WriteLine("ItemsSource의 타입: " + find_type.FullName);

                        item_type_name = find_type.FullName;
                    }
                }

                ModelFullName = item_type_name;
                isFieldEditorVisible = true;

                fieldEditorWindow.Open();
                await InvokeAsync(StateHasChanged);
            }
        }

    }

    public partial class RwDataGrid
    {
        private void SelectCell(int row, int col)
        {
            SelectedRowIndex = row;
            SelectedColumnIndex = col;
        }

        /// <summary>
        /// True for exactly one cell, the one at SelectedRowIndex and SelectedColumnIndex; both are
        /// -1 when no cell is selected.
        /// </summary>
        private bool IsSelected(int row, int col)
        {
            return SelectedRowIndex == row && SelectedColumnIndex == col;
        }

        /// <summary>
        /// Row moves are bounded by _ItemsSource, which is the current page when paging is on, and
        /// column moves by the number of visible columns. Example: starting from -1, "down" selects
        /// row 0 but the column stays -1, so the guard below returns before any callback runs.
        /// </summary>
        private async Task MoveCursor(string direction)
        {
            if (direction == "up" && SelectedRowIndex > 0) { SelectedRowIndex--; };
            if (direction == "down" && SelectedRowIndex < _ItemsSource.Count() - 1) { SelectedRowIndex++; };
            if (direction == "left" && SelectedColumnIndex > 0) { SelectedColumnIndex--; };
            if (direction == "right" && SelectedColumnIndex < Columns.Count(x => !x.Gc_Hide) - 1) { SelectedColumnIndex++; };

            Console.WriteLine($"direction {direction}, {SelectedRowIndex} : {SelectedColumnIndex}");

            if (IsCellEditng)
            {
                IsCellEditng = false;
            }

            // SelectedRowIndex is used directly as an index into the current page list. Any cell
            // edit in progress is closed before the selection changes. Before any cell is selected,
            // or on an empty page, there is no cell to move to.
            if (SelectedRowIndex < 0 || SelectedColumnIndex < 0 || SelectedRowIndex >= _ItemsSourceList.Count) { return; }
            var find_item = _ItemsSourceList[SelectedRowIndex];

            if (SelectedItem != find_item)
                SelectedItem = find_item;

            // The redraw, a 50 ms pause and a yield run before CellSelected, so the receiver is
            // notified after the new selection has had a chance to reach the screen.
            await InvokeAsync(StateHasChanged);
            await Task.Delay(50);
            await Task.Yield();

            if (CellSelected.HasDelegate)
            {
                // The column index counts only visible columns, as the DOM does.
                var args_column = Columns.Where(x => !x.Gc_Hide).ElementAt(SelectedColumnIndex);
                var args_item = find_item;
                CellSelected.InvokeAsync(new CellClickEventArgs() { Column = args_column, Item = args_item });
            }
        }
    }

    public partial class RwDataGrid
    {
        /// <summary>
        /// The page script passes indexes as strings; Int32.Parse throws on text that is not a
        /// number. Unlike MoveCursor, this method does not change SelectedItem.
        /// </summary>
        [JSInvokable("MoveCursor2")]
        public async Task MoveCursor2(string target_row_idx, string target_col_idx)
        {
            int row_idx = Int32.Parse(target_row_idx);
            int col_idx = Int32.Parse(target_col_idx);

            SelectedRowIndex = row_idx;
            SelectedColumnIndex = col_idx;

            // 다시 그림
            if (IsCellEditng)
            {
                IsCellEditng = false;
            }

            // The redraw runs even when nobody listens to CellSelected, so the moved highlight is
            // always shown.
            await InvokeAsync(StateHasChanged);

            if (!CellSelected.HasDelegate) { return; }
            // The first column bound counts all columns, hidden ones included; the visible-only
            // bound is checked again below before the column is picked.
            if (SelectedRowIndex < 0 || SelectedColumnIndex < 0 || SelectedRowIndex >= _ItemsSourceList?.Count || SelectedColumnIndex >= _Columns?.Count) { return; }

            List<EntityFieldDetail> visibleColumns = _Columns.Where(x => !x.Gc_Hide).ToList();

            if ((SelectedColumnIndex < visibleColumns.Count))
            {
                var args_column = visibleColumns[SelectedColumnIndex];
                var args_item = _ItemsSourceList[SelectedRowIndex];
                if (args_column != null && args_item != null)
                    CellSelected.InvokeAsync(new CellClickEventArgs() { Column = args_column, Item = args_item });
            }
        }
    }

    public partial class RwDataGrid
    {
        /// <summary>
        /// Turned on by CellEditor_OnkeyDown. Every cursor move, whether by keyboard, by script or
        /// by MoveCursor2, turns it off before the selection changes.
        /// </summary>
        private bool IsCellEditng = false;
    }

    public partial class RwDataGrid
    {
        private async Task OnRowClick(dynamic rowData)
        {
            // In LikeExcel mode a row click changes nothing here; selection there goes by cell,
            // through OnCellClick.
            if (EditorMode == RwDataGridEditorMode.LikeExcel)
            {
            }
            else
            {

                _SelectedRowData = rowData;
                await InvokeAsync(StateHasChanged);

                if (RowSelected.HasDelegate)
                {
                    // RowSelected runs after the redraw, on the renderer so the receiver can redraw; it
                    // is awaited, so an exception in it reaches the renderer and is not lost.
                    await RowSelected.InvokeAsync(rowData);
                }

                await Task.CompletedTask;
            }
        }

        /// <summary>
        /// The redraw comes before the callback. Async void, so nothing awaits this handler.
        /// </summary>
        private async void OnRowDoubleClick(dynamic rowData)
        {
            await UpdateLayoutAsync();
            await RowDoubleClicked.InvokeAsync(rowData);
        }

        private async Task OnCellClick(EntityFieldDetail column, dynamic item, int col_idx = -1, int row_idx = -1, bool is_dbl = false)
        {

            // Clicks are ignored unless the grid is in Cell cursor mode or a CellClick listener is
            // set.
            if ((CursorMode != RwDataGridCursorMode.Cell) && !CellClick.HasDelegate) return;

            Console.WriteLine($"Cell Clicked: Column={col_idx}, Row={row_idx}");

            SelectedColumnIndex = col_idx;
            SelectedRowIndex = row_idx;
            await InvokeAsync(StateHasChanged);

            if (EditorMode == RwDataGridEditorMode.LikeExcel || is_dbl)
            {
                // The 100 ms pause gives the redraw time to move focus to the new cell before the
                // script scrolls it into view.
                await Task.Delay(100);
                await JS.InvokeVoidAsync("rwgridScrollToFocusedCell", new object[] { UniqueID });            
            }

            if (CellClick.HasDelegate)
            {
                // Only CellClick carries IsDblClick; CellSelected below gets just the column and
                // the item.
                var args = new CellClickEventArgs() { Column = column, Item = item, IsDblClick = is_dbl };

                CellClick.InvokeAsync(args);
            }

            if (CellSelected.HasDelegate)
            {
                var args = new CellClickEventArgs() { Column = column, Item = item };

                CellSelected.InvokeAsync(args);
            }
            
        }

        [JSInvokable]
        public void OnRowDragEnd(int data_row_idx, int old_idx, int new_idx)
        {
            RowDragedEvent evt = new RowDragedEvent();

            var data_rows = ItemsSource.ToArray();

            var row_data = data_rows.Length > data_row_idx ? data_rows[data_row_idx] : null;
            if (row_data != null)
            {
                evt.RowData = row_data;
                evt.OldIndex = old_idx;
                evt.NewIndex = new_idx;
            }

            RowDraged.InvokeAsync(evt);
        }
    }

    public partial class RwDataGrid
    {
        // 선택된 행 데이터
        public object SelectedItem
        {
            get
            {
                return _SelectedRowData;
            }
            set
            {
                if (value == null)
                {
                    _SelectedRowData = null;
                }
                else
                {
                    if (_ItemsSourceList != null && _ItemsSourceList.Count > 0)
                    {
                        if (_ItemsSourceList.Contains(value))
                        {
                            _SelectedRowData = value;
                        }
                    }
                }
            }
        }

        // 선택된 행의 인덱스
        public int SelectedIndex
        {
            get
            {
                if (_SelectedRowData != null)
                {
                    return _ItemsSourceList.IndexOf(_SelectedRowData);
                }

                return -1;
            }
        }

        /// <summary>
        /// Nothing happens at index 0 or when nothing is selected (-1). The script scrolls the row
        /// whose element id is "{UniqueID}-rowidx-{index}" to the top.
        /// </summary>
        public async void MoveUp()
        {
            int currentIndex = SelectedIndex;
            if (currentIndex > 0)
            {
                _SelectedRowData = _ItemsSourceList[currentIndex - 1];
                await InvokeAsync(StateHasChanged);
                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "scrollIntoViewStart", new object[] { $"{UniqueID}-rowidx-{currentIndex - 1}" });
            }
        }

        /// <summary>
        /// With nothing selected (-1) and at least one row, this selects row 0; at the last row
        /// nothing happens. The scroll id uses SelectedIndex read again after the change.
        /// </summary>
        public async void MoveDown()
        {
            int currentIndex = SelectedIndex;
            if (currentIndex < _ItemsSourceList.Count - 1)
            {
                _SelectedRowData = _ItemsSourceList[currentIndex + 1];
                await InvokeAsync(StateHasChanged);
                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "scrollIntoViewIfNeeded", new object[] { $"{UniqueID}-rowidx-{SelectedIndex}" });
            }
        }

        /// <summary>
        /// Calls StateHasChanged directly, so unlike MoveUp and MoveDown it must be called on the
        /// renderer's thread.
        /// </summary>
        public void SelectFirst()
        {
            if (_ItemsSourceList != null && _ItemsSourceList.Count > 0)
            {
                _SelectedRowData = _ItemsSourceList[0];
                StateHasChanged();
            }
        }
    }

    public partial class RwDataGrid
    {
        // 외부에서 전달받을 파라미터
        [Parameter] public List<EntityFieldDetail> Columns { get; set; }
        /// <summary>
        /// OnBaseParametersSetAsync compares this by reference with the bound sequence, so changing
        /// the same list in place does not rebind on its own.
        /// </summary>
        [Parameter] public IEnumerable<dynamic> ItemsSource { get; set; }
        [Parameter] public EventCallback<dynamic> RowSelected { get; set; }
        [Parameter] public EventCallback<dynamic> RowDoubleClicked { get; set; }

        [Parameter] public EventCallback<RowDragedEvent> RowDraged { get; set; }
        [Parameter] public EventCallback<CellClickEventArgs> CellClick { get; set; }
        [Parameter] public Action<RwDataGridCellRenderEventArgs> CellRendering { get; set; }
        [Parameter] public EventCallback<CellClickEventArgs> CellValueChanged { get; set; }
        [Parameter] public EventCallback<CellClickEventArgs> CellSelected { get; set; }
        [Parameter] public EventCallback<IEnumerable<dynamic>> ItemsSourceChanged { get; set; }

        /// <summary>
        /// When false, every filtered and sorted row is bound; PagingUpdate still clamps
        /// CurrentPage.
        /// </summary>
        [Parameter] public bool UsePager { get; set; } = false;

        [Parameter] public bool UsePagerSubCount { get; set; } = false;
        [Parameter] public string GridHeight { get; set; }

        [Parameter] public string RowClass { get; set; }
        [Parameter] public string Class { get; set; }

        [Parameter] public int RowHeight { get; set; } = 28;

        [Parameter] public bool UseRowDragDrop { get; set; } = false;

        [Parameter] public string UseColumnDrag { get; set; } = null;

        [Parameter] public bool UseColumnFilter { get; set; } = false;

        [Parameter] public bool UseColumnsort { get; set; } = false;

        [Parameter] public bool UseOptionToolBar { get; set; } = false;

        [Parameter] public bool UseSearchBar { get; set; } = false;

        [Parameter] public bool UseColumnGrouphBar { get; set; } = false;

        [Parameter] public bool UseExcelDownBar { get; set; } = false;

        [Parameter] public bool UseFieldEditor { get; set; } = true;

        [Parameter] public bool ShowLoadingBar { get; set; } = false;

        [Parameter] public string RowRenderTemplate { get; set; }

        /// <summary>
        /// LikeExcel turns off row-click selection, lets F2 or space start cell editing, and
        /// scrolls to the clicked cell.
        /// </summary>
        [Parameter] public RwDataGridEditorMode EditorMode { get; set; }

        /// <summary>
        /// Row by default; in Cell mode OnCellClick tracks the selected cell even without a
        /// CellClick listener.
        /// </summary>
        [Parameter] public RwDataGridCursorMode CursorMode { get; set; } = RwDataGridCursorMode.Row;
    }

    public partial class RwDataGrid
    {
        /// <summary>
        /// The view actually bound: filtered, sorted and, with UsePager, cut to one page.
        /// </summary>
        private IEnumerable<object> _ItemsSource { get; set; }
        /// <summary>
        /// Filtered rows before sorting and paging.
        /// </summary>
        private IEnumerable<object> _ItemsSource_Filtered { get; set; }
        /// <summary>
        /// A list copy of _ItemsSource, used for index-based selection and keyboard moves.
        /// </summary>
        private IList<object> _ItemsSourceList { get; set; }
        private object _SelectedRowData { get; set; }

        /// <summary>
        /// Set by binds and read by OnBaseAfterRenderAsync, which runs one cell sync after the next
        /// render that is not the first.
        /// </summary>
        private bool _isDataBound = false;

        private bool _isLoading = false;

        private string _globalFilterString = string.Empty;

        /// <summary>
        /// Public entry point. It clears the selection, binds ItemsSource and clamps the page
        /// against the unfiltered count. opt.FilterString, when given, becomes the global search
        /// before the full _DataBind runs; the search box text is left as it is.
        /// </summary>
        public async Task DataBind(RwGridDataBindOptions opt = null)
        {
            _SelectedRowData = null;

            _ItemsSource = null;
            _ItemsSource = ItemsSource;
            // Turns a null search string into an empty one and keeps any other value.
            _globalFilterString = string.IsNullOrEmpty(_globalFilterString) ? string.Empty : _globalFilterString;
            _isDataBound = true;

            PagingUpdate();
            if (opt != null && !opt.FilterString.IsNullOrEmpty())
            {
                _globalFilterString = opt.FilterString;
            }

            await _DataBind();
        }

        /// <summary>
        /// Default page size until PageSize is copied in before the first render.
        /// </summary>
        private int _PageSize = 20;

        /// <summary>
        /// Always starts again from ItemsSource, so repeated binds do not stack filters on an
        /// already filtered set. Order: filter, sort, page, rebuild chips, build the list copy.
        /// Script work runs only after the first render; before it only the data state changes.
        /// Exceptions are logged and never reach the caller.
        /// </summary>
        private async Task _DataBind()
        {
            try
            {
                if (ShowLoadingBar)
                {
                    _isLoading = true;
                    await UpdateLayoutAsync();
                }

                IEnumerable<dynamic> all_items = ItemsSource;
                _ItemsSource_Filtered = FilterUpdate(all_items);
                _ItemsSource = SortUpdate(_ItemsSource_Filtered);

                
                PagingUpdate();        
                UpdateGridOption();

                _ItemsSourceList = _ItemsSource?.ToList();

                if (_isrender)
                {
                    // Awaited, so _DataBind returns only after hiding the overlay, syncing cells
                    // and requesting the redraw; UpdateLayoutAsync goes through InvokeAsync, which
                    // moves the redraw back onto the renderer.
                    await Task.Run(async () =>
                    {
                        if (ShowLoadingBar)
                        {
                            _isLoading = false;
                            await UpdateLayoutAsync();

                            await Task.Delay(50);
                            await UICellSync();
                        }

                        _isDataBound = true; // 강력메모
                        // Asks the next after-render pass to run column setup and a cell sync.
                        _req_column_init = true;
                        await UpdateLayoutAsync();
                    });
                }
            }
            catch (Exception ex)
            {
                ex.AppendErrorLog(AppDataSvc?.LoginInfo.UserID);
            }
            finally
            {
                // The overlay also goes away when the bind ran before the first render or failed.
                if (ShowLoadingBar && _isLoading)
                {
                    _isLoading = false;
                    await UpdateLayoutAsync();
                }
            }
        }

        /// <summary>
        /// True when every character is one of the 19 Hangul initial consonants in the list.
        /// Example: "ㄱㄴ" gives true and "가" gives false. An empty string also gives true, but
        /// FilterUpdate never passes one because its split drops empty entries.
        /// </summary>
        public static bool IsOnlyInitials(string input)
        {
            // "ㄱㄲㄴㄷㄸㄹㅁㅂㅃㅅㅆㅇㅈㅉㅊㅋㅌㅍㅎ"에 포함된 문자로만 이루어져 있는지 확인
            return input.All(c => string.Concat("ㄱㄲㄴㄷㄸㄹㅁㅂㅃㅅㅆㅇㅈㅉㅊㅋㅌㅍㅎ").Contains(c));
        }

        /// <summary>
        /// Returns the text a user sees in the cell: a code-bound column shows the matching code
        /// name from AppCommon.CodeItems, falling back to the stored value. Null gives an empty
        /// string, which the global search never matches.
        /// </summary>
        private string GetDisplayValue(dynamic item, EntityFieldDetail column)
        {
            var rawValue = EntityHelper.GetPropValue(item, column.FieldName); // 리플렉션 사용
            if (rawValue == null) return string.Empty;

            string strVal = rawValue.ToString();

            if (column.Gc_Code_IsCodeBind && !string.IsNullOrEmpty(column.Gc_Code_Value))
            {
                var codeItem = AppCommon.CodeItems
                    .FirstOrDefault(x => x.GroupCode == column.Gc_Code_Value && x.CodeValue == strVal);
                if (codeItem != null) return codeItem.CodeName ?? strVal;
            }

            return strVal;
        }

        /// <summary>
        /// Three stages in order: the global text search, then typed column conditions, then "in"
        /// value filters; each stage narrows the result of the one before.
        /// </summary>
        private IEnumerable<dynamic> FilterUpdate(IEnumerable<dynamic> items)
        {
            // 전역 필터 적용
            if (!_globalFilterString.IsNullOrEmpty())
            {
                // Keywords are ANDed and columns are ORed: "ab 12" keeps a row only if some column
                // contains "ab" and some column, possibly another one, contains "12", ignoring
                // case. Hidden columns are searched too, because the check runs over all of
                // _Columns.
                List<string> keywords = _globalFilterString.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();

                items = items.Where(item =>
                    keywords.All(keyword =>
                        _Columns.Any(column =>
                        {
                            // 값 추출
                            string displayValue = GetDisplayValue(item, column);
                            if (!string.IsNullOrEmpty(displayValue))
                            {
                                if (IsOnlyInitials(keyword))
                                {
                                    // A keyword made only of initial consonants is matched against
                                    // the initials of the display text, so typing initials finds
                                    // Hangul words that start with those sounds.
                                    string initials = HangulHelper.ExtractInitials(displayValue);
                                    return initials.Contains(keyword, StringComparison.OrdinalIgnoreCase);
                                }
                                else
                                {
                                    return displayValue.Contains(keyword, StringComparison.OrdinalIgnoreCase);
                                }
                            }
                            return false;
                        })
                    )
                ).ToList();
            }


            if (FilterItems.Where(x => x.Condition != "in").ToList().Count > 0)
            {
                // All typed conditions go to EntityHelper.Filter together in one call.
                items = EntityHelper.Filter(items, FilterItems.Where(x => x.Condition != "in").ToList()).ToList();

            }

            // Each "in" filter keeps only the rows whose value, as text, is one of the selected
            // values. Rows with null are dropped, and several "in" filters combine as AND.
            var cascadingFilters = FilterItems.Where(x => x.Condition == "in").ToList();
            if (cascadingFilters.Count > 0)
            {
                foreach (var filter in cascadingFilters)
                {
                    // Tag에 저장된 다중 필터 정보를 Dictionary<string, HashSet<string>> 형태로 읽음
                    var multiFilterDict = filter.Tag as Dictionary<string, HashSet<string>>;
                    if (multiFilterDict != null)
                    {
                        string columnName = filter.FieldName;
                        // If the Tag has no entry for the field, the empty set removes every row.
                        HashSet<string> selectedValues = multiFilterDict.ContainsKey(columnName)
                            ? multiFilterDict[columnName]
                            : new HashSet<string>();

                        items = items
                            .Where(item =>
                            {
                                var val = EntityHelper.GetPropValue(item, columnName);
                                return val != null && selectedValues.Contains(val.ToString());
                            })
                            .ToList();
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// A lighter bind: it puts the raw ItemsSource on screen and clears the sorts, but it does
        /// not filter, page or rebuild _ItemsSourceList or the chips. Async void; it redraws, waits
        /// 50 ms and then syncs cell widths.
        /// </summary>
        public async void DataBindAsync()
        {
            _SelectedRowData = null;

            _ItemsSource = null;
            _ItemsSource = ItemsSource;
            SortOrders.Clear();
            _isDataBound = true;

            await UpdateLayoutAsync();
            await Task.Delay(50);
            await UICellSync();
        }

        private RenderFragment TemplateRender(EntityFieldDetail column, dynamic item)
        {
            return column.Template(item);
        }

        /// <summary>
        /// Key handling for cell editing. Arrows leave the state as it is when not editing. F2 or
        /// space starts editing, but only in LikeExcel mode. Enter, Tab and Escape end editing.
        /// When not editing, a single letter or digit, the IME "Process" key or Backspace starts
        /// editing. Example: space outside LikeExcel fails the first test and is not a letter or
        /// digit, so nothing changes.
        /// </summary>
        private async Task CellEditor_OnkeyDown(KeyboardEventArgs e)
        {
            try
            {
                if (!IsCellEditng && (e.Key == "ArrowUp" || e.Key == "ArrowDown" || e.Key == "ArrowLeft" || e.Key == "ArrowRight"))
                {
                    return;
                }

                // F2이고 모드가 인라인 엑셀이고 에디터가 편집중이지 않으면 수정모드로 변경
                if ((e.Key == "F2" || e.Key == " ") && EditorMode == RwDataGridEditorMode.LikeExcel && !IsCellEditng)
                {
                    IsCellEditng = true;
                }
                else if (e.Key == "Enter" || e.Key == "Tab" || e.Key == "Escape")
                {
                    IsCellEditng = false;
                }
                // 셀에 에디터 수정모드 중이 아니고 글자입력하거나 백스페이스를 누르면 수정모드로 변경
                else if (IsCellEditng == false)
                {
                    if (IsValidTextInput(e.Key) || e.Key == "Process" || e.Key == "Backspace")
                    {
                        IsCellEditng = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("4097 : " + ex.Message);
            }
            finally
            {
                await Task.CompletedTask;
            }
        }

        /// <summary>
        /// Multi-character key names such as "ArrowUp" or "Shift" fail the length test.
        /// </summary>
        private bool IsValidTextInput(string key)
        {
            // 글자를 입력할 수 있는 키인지 확인 (예: 한글, 영문, 숫자 등)
            return key.Length == 1 && (char.IsLetterOrDigit(key[0]) || char.IsLetter(key[0]));
        }
    }

    public partial class RwDataGrid
    {
        private bool _shouldRender = false;
        private bool _req_column_init = false;

        /// <summary>
        /// Holds the same list as the Columns parameter, so setting FilterString or
        /// GroupColumnIndex changes the caller's column objects too.
        /// </summary>
        private List<EntityFieldDetail> _Columns { get; set; }

        /// <summary>
        /// On first render it marks the grid as rendered, adopts PageSize, and registers the grid
        /// with the script under UniqueID. On later renders it runs one cell sync after each bind.
        /// When a bind has asked for it, it starts column setup after 100 ms without waiting for
        /// it.
        /// </summary>
        protected override async Task OnBaseAfterRenderAsync(bool firstRender)
        {
            await base.OnBaseAfterRenderAsync(firstRender);

            if (firstRender)
            {
                _isrender = true;

                _objRef = DotNetObjectReference.Create(this);
                _PageSize = PageSize;

                if (_objRef == null)
                {
                    Console.WriteLine("DotNetObjectReference 생성 되지 않았습니다. (_objRef 가 null)");
                }

                // Registration has to happen before the script can call MoveCursor2,
                // ShowFieldEditor or the other invokable methods; earlier binds skip all script
                // work because _isrender is still false.
                await JS.InvokeVoidAsync("rwgridManager.addGrid", new object[] { UniqueID, _objRef });
            }

            if (!firstRender && _isDataBound)
            {
                _isDataBound = false;
                await UICellSync();
            }

            if(_req_column_init)
            {
                _req_column_init = false;
                _ = Task.Run(async () =>
                {
                    await Task.Delay(100);
                    await ColumnInit();
                    await UICellSync();
                });
            }
        }

        protected override async Task OnBaseParametersSetAsync()
        {
            // The first bind runs before the first render, so it already pages by PageSize.
            if (!_isrender) _PageSize = PageSize;

            // _DataBind replaces _ItemsSource with a sorted, filtered or paged sequence. Once any
            // of these is active the two references differ, so every later parameter set rebinds;
            // with none active they stay the same object and no rebind happens.
            if (!EqualityComparer<IEnumerable<object>>.Default.Equals(ItemsSource, _ItemsSource))
            {
                if (!_isrender) _PageSize = PageSize;
                _ItemsSource = ItemsSource;
                await _DataBind();
            }

            // Compared by reference, so only a new Columns list rebuilds the column groups.
            if (!(Columns == _Columns))
            {
                _Columns = Columns;
                Organize_Columns();
                await UpdateLayoutAsync();
            }

            await base.OnBaseParametersSetAsync();
        }

        protected override async ValueTask OnBaseDisposeAsync()
        {
            try
            {
                // Takes the grid out of the script's registry; errors here and from the base
                // dispose are logged, not thrown.
                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rwgridManager.removeGrid", new object[] { UniqueID, AppDataSvc.LoginInfo });
                await base.OnBaseDisposeAsync();
            }
            catch (Exception ex)
            {
                ex.AppendErrorLog(AppDataSvc.LoginInfo.UserID);
            }
        }

        /// <summary>
        /// Synchronous; it must run on the renderer's thread, while UpdateLayoutAsync can be called
        /// from any thread.
        /// </summary>
        public void UpdateLayout()
        {
            StateHasChanged();
        }

        public async Task UpdateLayoutAsync()
        {
            await InvokeAsync(StateHasChanged);
        }

        // 컬럼 그룹 정보 구성
        private void Organize_Columns()
        {
            int group_index = 0;
            Grouped_Columns.Clear();
            ColumnGroup current_group = null;

            if (_Columns != null)
            {
                foreach (var column in _Columns)
                {
                    if (column.Gc_Hide)
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(column.ColumnGroup))
                    {
                        if (current_group != null && current_group._Columns.Any())
                        {
                            Grouped_Columns.Add(current_group);
                        }

                        current_group = new ColumnGroup() { Name = "", Index = group_index++ };
                        current_group._Columns.Add(column);
                    }
                    else
                    {
                        if (current_group == null || current_group.Name != column.ColumnGroup)
                        {
                            if (current_group != null && current_group._Columns.Any())
                            {
                                Grouped_Columns.Add(current_group);
                            }

                            current_group = new ColumnGroup() { Name = column.ColumnGroup, Index = group_index++ };
                        }

                        current_group._Columns.Add(column);
                    }

                    // Only visible columns get a GroupColumnIndex; hidden columns keep their old
                    // value.
                    column.GroupColumnIndex = current_group.Index;
                }
            }

            if (current_group != null && current_group._Columns.Any())
            {
                Grouped_Columns.Add(current_group);
            }
        }
    }

    public partial class RwDataGrid
    {
        // 복수 필드 정렬을 위한 리스트 (열 이름, 방향, 순위)
        private List<(EntityFieldDetail column, string FieldName, int sortOrder)> sortOrders = new();

        // 컬럼을 지정하여 정렬
        private async void ApplyMultiSort(string columnName, bool reqUpdate = true)
        {
            // sortOrders 리스트에서 해당 열의 이름과 일치하는 항목을 찾음
            var sortIndex = sortOrders.FindIndex(so => so.FieldName == columnName);

            if (sortIndex != -1)
            {
                var existingSort = sortOrders[sortIndex];
                switch (existingSort.sortOrder)
                {
                    case 1: // Ascending
                        existingSort.sortOrder = -1; // Change to Descending
                        // The tuple is a value type, so the changed copy has to be written back
                        // into the list to take effect.
                        sortOrders[sortIndex] = existingSort;
                        break;
                    case -1: // Descending
                        sortOrders.RemoveAt(sortIndex); // Remove sorting for this column
                        break;
                }
            }
            else
            {
                // 새로운 열에 대한 정렬 추가
                var column = _Columns.FirstOrDefault(x => x.FieldName == columnName);
                if (column != null)
                    sortOrders.Add((column, columnName, 1)); // Start with Ascending
            }

            if (reqUpdate)
                await _DataBind();
        }

        /// <summary>
        /// Sorts in memory with Dynamic LINQ, and the result is deferred: it is enumerated again
        /// each time the rows are read.
        /// </summary>
        public IEnumerable<dynamic> SortUpdate(IEnumerable<dynamic> items)
        {
            if (sortOrders.Any()) // 정렬 조건이 있을 때만 적용
            {
                var sortingQuery = CreateSortingQuery();
                if (!string.IsNullOrEmpty(sortingQuery))
                {
                    items = items.AsQueryable().OrderBy(sortingQuery);
                }
            }

            return items;
        }

        private string CreateSortingQuery()
        {
            // Example: ascending Name and then descending Qty give "Name ascending, Qty
            // descending".
            return string.Join(", ", sortOrders.Select(so => so.FieldName + " " + (so.sortOrder == 1 ? "ascending" : "descending")));
        }

        private IQueryable<T> ApplySorting<T>(IQueryable<T> source)
        {
            var sortingQuery = CreateSortingQuery();
            if (!string.IsNullOrEmpty(sortingQuery))
            {
                source = source.OrderBy(sortingQuery);
            }
            return source;
        }
    }

    public partial class RwDataGrid
    {
        // 옵션 필터를 위한 조건 List
        private List<EntityFilterCondition> FilterItems = new();
        // 선택된 값들을 추적하는 HashSet
        private Dictionary<string, HashSet<string>> selectedFilterValues = new Dictionary<string, HashSet<string>>();

        // 필터링 조건 추가
        private async void AddFilter(EntityFieldDetail column, string search)
        {
            // 동일한 열에 대한 기존 필터 조건이 있는지 확인
            var find_item = FilterItems.FirstOrDefault(x => x.FieldName == column.FieldName && x.Condition != "in");

            if (find_item != null)
            {
                // 동일한 열에 대한 필터가 이미 있는 경우, 해당 필터를 업데이트
                FilterItems.Remove(find_item);
            }

            if (!search.IsNullOrEmpty())
            {
                var new_filter = new EntityFilterCondition
                {
                    FieldName = column.FieldName,
                    Condition = search,
                    Title = column.ColumnName,
                    Tag = column
                };

                // 새로운 필터 조건을 필터 목록에 추가
                FilterItems.Add(new_filter);
            }

            await _DataBind();
        }

        /// <summary>
        /// Reads the full ItemsSource, not the filtered rows, with the property found on the first
        /// item's type. Empty values are left out and duplicates merge. Example: "B", null, "A",
        /// "B" give ["A", "B"]. Any exception, such as an item of another type, gives an empty
        /// list.
        /// </summary>
        private List<string> GetColumnDistinctValues(EntityFieldDetail column)
        {
            try
            {
                var fieldName = column.FieldName;
                if (ItemsSource == null || string.IsNullOrWhiteSpace(fieldName))
                    return new List<string>();

                // 첫 번째 항목의 타입을 가져옵니다 (예제에서는 ItemsSource가 모두 같은 타입이라 가정)
                var firstItem = ItemsSource.FirstOrDefault();
                if (firstItem == null)
                    return new List<string>();

                var propInfo = firstItem.GetType().GetProperty(fieldName);
                if (propInfo == null)
                    return new List<string>();

                var distinctSet = new HashSet<string>();
                foreach (var item in ItemsSource)
                {
                    var val = propInfo.GetValue(item)?.ToString() ?? "";
                    if (!string.IsNullOrEmpty(val))
                        distinctSet.Add(val);
                }
                return distinctSet.OrderBy(x => x).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return new List<string>();
            }
        }

        /// <summary>
        /// Only empties the header filter boxes; FilterItems is not changed and nothing is rebound.
        /// </summary>
        private void ClearFilters()
        {
            foreach (var column in _Columns)
            {
                column.FilterString = string.Empty;
            }
        }

        private async void HideColumnPopOver(string id)
        {
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rxpopover_hide", id);
        }

        // 특정 값이 선택되어 있는지 확인
        private bool IsFilterValueSelected(EntityFieldDetail column, string value)
        {
            var findFilter = FilterItems.FirstOrDefault(x => x.FieldName == column.FieldName && x.Condition == "in");
            if (findFilter != null)
            {
                var columnData = findFilter.Tag as Dictionary<string, HashSet<string>>;
                if (columnData != null && columnData.ContainsKey(column.FieldName))
                {
                    return columnData[column.FieldName].Contains(value);
                }
            }

            return false;
        }

        // 체크박스 클릭 시 선택/해제
        private async Task OnFilterValueSelect(EntityFieldDetail column, string value)
        {
            var findFilter = FilterItems.FirstOrDefault(x => x.FieldName == column.FieldName && x.Condition == "in");
            
            if (findFilter == null)
            {
                var newFilter = new EntityFilterCondition
                {
                    FieldName = column.FieldName,
                    Condition = "in",
                    Title = column.ColumnName,
                    Tag = new Dictionary<string, HashSet<string>> { { column.FieldName, new HashSet<string> { value } } }
                };

                FilterItems.Add(newFilter);
            }
            else
            {
                var columnData = findFilter.Tag as Dictionary<string, HashSet<string>>;
                if (columnData != null)
                {
                    var values = columnData[column.FieldName];
                    if (values.Contains(value))
                    {
                        values.Remove(value);
                    }
                    else
                    {
                        values.Add(value);
                    }

                    // HashSet이 비었다면 Filter 제거
                    if (values.Count == 0)
                    {
                        FilterItems.Remove(findFilter);
                    }
                }
            }
            
            await _DataBind();
        }
    }

    public partial class RwDataGrid
    {
        int TotalHeight { get; set; }
        int VisibleHeight { get; set; }
        int ScrollTop { get; set; }
        int ItemHeight => 40; // Height of each list item in pixels


        /// <summary>
        /// The script reports scroll metrics, and each call stores them and redraws.
        /// </summary>
        [JSInvokable]
        public void OnScroll(int scrollTop, int visibleHeight, int totalHeight)
        {
            ScrollTop = scrollTop;
            VisibleHeight = visibleHeight;
            TotalHeight = totalHeight;
            StateHasChanged();
        }
    }

    public partial class RwDataGrid
    {
        /// <summary>
        /// The search box text and the token of the pending debounce delay.
        /// </summary>
        protected class _RwGridState
        {
            public string SearchText { get; set; }
            public CancellationTokenSource SearchCts { get; set; }
        }

        private _RwGridState _searchState { get; set; } = new _RwGridState();
        private DotNetObjectReference<RwDataGrid> _objRef = null;

        public enum DataRenderingMode
        {
            Normal
            , Virtualize
        }

        private bool _isrender = false;

        public DataRenderingMode RenderingMode { get; set; } = DataRenderingMode.Virtualize;

        /// <summary>
        /// Field names used for row grouping, changed by the group bar and by chips; null until
        /// set.
        /// </summary>
        public List<string> Groups { get; set; }

        public string PagerSubTitle { get; set; }

        public int PagerSubCount { get; set; }

        public class RwDataGridRow
        {
            public bool IsRowHeader { get; set; }
            public string RowHeaderID { get; set; }

            public dynamic RowData { get; set; }
        }

        /// <summary>
        /// -1 means no selection. Rows are counted in the current list and columns among visible
        /// columns only.
        /// </summary>
        public int SelectedRowIndex { get; set; } = -1;
        public int SelectedColumnIndex { get; set; } = -1;

        /// <summary>
        /// Generated per instance; it is the key in the script's grid registry and the prefix of
        /// row element ids such as "{UniqueID}-rowidx-3".
        /// </summary>
        private string UniqueID = "rw-grid-" + ShortId.Generate();
    }
}
