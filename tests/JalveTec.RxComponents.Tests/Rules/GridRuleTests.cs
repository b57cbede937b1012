/*
 * Tests filtering, sorting, paging, grouping, subtotals, in-cell editing, Excel export and link
 * popups on the RwDataGrid, RxDataGrid, RsGrid and RsGrid2 components. Each test renders a grid
 * with bUnit, drives it through DOM events or public methods, and reads results from both the
 * markup and the row objects that the editors write to. Rows and columns come from the
 * GridJobTests helpers and from the Row and Line classes declared here, which supply nullable,
 * nested and dotted-path fields. Within a test the steps depend on one another, because each
 * assertion relies on the grid state that the previous step left.
 */
using Bunit;
using JalveTec.RsComponent;
using JalveTec.RxComponents.C2024_01;
using JalveTec.RxComponents.Component;
using JalveTec.RxComponents.Tests.Jobs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MiniExcelLibs;
using RxMES.Core.Model.MM;
using RxMES.Core.Model.System;
using Telerik.Blazor.Components;
using Xunit;
using RwComboBox = JalveTec.RxComponents._2024._01.RwComboBox;

namespace JalveTec.RxComponents.Tests.Rules;

public class GridRuleTests
{
    [Fact]
    public async Task RwDataGrid_FiltersThenSortsThenPagesAndGroupsWithinThePage()
    {
        using var ctx = new RxTestContext();
        var filterable = new Dictionary<string, string> { ["UseColumnFilter"] = "true", ["GroupColumn"] = "true" };
        var cut = ctx.Render<RwDataGrid>(p => p
            .Add(x => x.ItemsSource, GridJobTests.Fruits())
            .Add(x => x.Columns, [
                GridJobTests.Column("ItemCode", "코드", "Text", null),
                GridJobTests.Column("ItemName", "품명", "Text", null).With(c => c.OptionData = new(filterable)),
                GridJobTests.Column("ItemSePrice", "단가", "Decimal", null).With(c => c.OptionData = new(filterable))])
            .Add(x => x.UseOptionToolBar, true).Add(x => x.UseColumnGrouphBar, true)
            .Add(x => x.UseColumnFilter, true).Add(x => x.UseColumnsort, true)
            .Add(x => x.UsePager, true).Add(x => x.PageSize, 3));
        // Cell index 1 of each data row is the name column, so the test compares rows by name.
        string[] Names() => cut.FindAll(".rw-data-row").Select(r => r.QuerySelectorAll(".rw-cell")[1].TextContent.Trim()).ToArray();
        string[] Pages() => cut.FindAll(".rw-pager-content button span").Select(b => b.TextContent).ToArray();
        // The element is looked up inside InvokeAsync, so it is found after the previous event's
        // re-render rather than before it.
        Task Click(Func<AngleSharp.Dom.IElement> find) => cut.InvokeAsync(() => find().ClickAsync(new()));
        AngleSharp.Dom.IElement Column(int i) => cut.FindAll(".rw-column")[i];

        // 값 필터 (단가 100, 300): 5 행, 3 행씩 2 쪽
        foreach (var value in new[] { "100", "300" })
            await Click(() => Column(2).QuerySelectorAll(".form-check").Single(f => f.TextContent.Trim() == value));
        // The two price values leave 5 rows; with a page size of 3 that makes ceil(5/3) = 2 pages.
        Assert.Equal(["사과", "배추", "복숭아"], Names());
        Assert.Equal(["1", "2"], Pages());

        // 정렬은 쪽을 나누기 전에 모든 행에
        await Click(() => Column(2));
        await Click(() => Column(2));
        Assert.Equal(["배추", "참외", "사과"], Names());
        // Page 2 holds the remaining rows of the whole sorted set, which shows that sorting
        // happened before the rows were split into pages.
        await Click(() => cut.FindAll(".rw-pager-content button span").Single(b => b.TextContent == "2").ParentElement);
        Assert.Equal(["복숭아", "포도"], Names());

        // 글자 필터로 행이 줄면 마지막 쪽으로
        await cut.InvokeAsync(() => Column(1).QuerySelector("input").ChangeAsync(new ChangeEventArgs { Value = "복" }));
        await cut.InvokeAsync(() => Column(1).QuerySelector("input").KeyUpAsync(new KeyboardEventArgs { Key = "Enter" }));
        Assert.Equal(["복숭아"], Names());
        // Clearing the filter stays on page 1, the page the one-row filter left, so the first
        // three sorted rows come back.
        await Click(() => Column(1).QuerySelector(".fa-xmark").ParentElement);
        Assert.Equal(["배추", "참외", "사과"], Names());

        // 그룹 막대에서 단가로 묶기: 보이는 쪽 안에서 묶는다
        var groupBar = cut.FindComponents<RxAutocompleted>()[1];
        await groupBar.InvokeAsync(() => groupBar.Find(".input-container").FocusInAsync(new()));
        await groupBar.InvokeAsync(() => groupBar.Find("input").ClickAsync(new()));
        await groupBar.InvokeAsync(() => groupBar.FindAll(".autocomplete-list li").Single(li => li.TextContent == "단가").MouseDownAsync(new()));
        // Only the prices on the visible page become group headers, in the page's current order,
        // and the rows themselves do not move.
        Assert.Equal(["300", "100"], cut.FindAll(".rw-group-header-content").Select(h => h.TextContent.Trim()));
        Assert.Equal(["배추", "참외", "사과"], Names());
    }

    [Fact]
    public async Task RxDataGrid_SubtotalsCloseEachRunAndTheGrandTotalIsOnTheLastPage()
    {
        using var ctx = new RxTestContext();
        List<EntityFieldDetail> columns = [
            GridJobTests.Column("ItemType", "구분", "Text", null).With(c => { c.IsGroupColumn = true; c.IsCellMergingEnabled = true; }),
            GridJobTests.Column("ItemCode", "품번", "Text", null),
            GridJobTests.Column("ItemName", "품명", "Text", null).With(c => { c.SubSumText = "소계"; c.TotalSumText = "합계"; }),
            GridJobTests.Column("ItemSePrice", "단가", "Decimal", null).With(c => { c.SumFunctionType = "Sum"; c.SumFunctionFields = "ItemType"; c.Gc_DataFormat = "#,0"; })];
        // The subtotals are RM = 300 and FG = 1,200, and their sum is the grand total of 1,500.
        var cut = ctx.Render<RxDataGrid>(p => p
            .Add(x => x.ItemsSource, GridJobTests.Typed("RM", "RM", "FG", "FG", "FG"))
            .Add(x => x.ColumnsSource, columns)
            .Add(x => x.UsePager, false));
        // Each row is reduced to a short token: a group row becomes "[type]", a data row becomes
        // its code with "*" when its first cell is merged, and a sum row becomes its text and
        // amount.
        string[] Rows() => cut.FindAll("tbody tr").Select(r =>
        {
            var td = r.QuerySelectorAll("td").Select(c => c.TextContent.Trim()).ToArray();
            return r.ClassList.Contains("rx-row-group") ? $"[{td[0]}]"
                : r.ClassList.Contains("rx-row") ? td[1] + (r.QuerySelector("td").ClassList.Contains("rx-grid-cell-merge") ? "*" : "")
                : $"{td[2]} {td[3]}";
        }).ToArray();

        // 두 번째 RM 행의 구분 칸은 위 칸과 합쳐진다; 그룹이 바뀌는 행은 합치지 않는다
        Assert.Equal(["[RM]", "RM01", "RM02*", "소계 300", "[FG]", "FG03", "FG04*", "FG05*", "소계 1,200", "합계 1,500"], Rows());

        // With 2 rows per page, page 1 holds RM01 and RM02, page 2 holds FG03 and FG04, and page 3
        // holds FG05.
        cut.Render(p => p.Add(x => x.UsePager, true).Add(x => x.PageSize, 2));
        Assert.DoesNotContain(Rows(), r => r.StartsWith("합계"));
        await cut.InvokeAsync(() => cut.FindAll(".k-pager button").Single(b => b.TextContent == "3").ClickAsync(new()));
        // On page 3, FG05 is the first row of its page, so it is not merged. The FG subtotal and
        // the grand total both close this last page.
        Assert.Equal(["[FG]", "FG05", "소계 1,200", "합계 1,500"], Rows());
    }

    [Fact]
    public async Task RwDataGrid_LoadingBarGoesAfterTheFirstBindAndARowSelectedErrorIsNotLost()
    {
        using var ctx = new RxTestContext();
        var cut = ctx.Render<RwDataGrid>(p => p
            .Add(x => x.ItemsSource, GridJobTests.Fruits())
            .Add(x => x.Columns, [GridJobTests.Column("ItemName", "품명", "Text", null)])
            .Add(x => x.ShowLoadingBar, true)
            .Add(x => x.RowSelected, EventCallback.Factory.Create<object>(this, (object _) => throw new InvalidOperationException("선택 실패"))));

        Assert.Empty(cut.FindAll(".rw-grid-loading-overlay"));
        // Only rows inside a container without d-none count; the 7 rows are the whole Fruits set.
        Assert.Equal(7, cut.FindAll(".content-container:not(.d-none) .rw-data-row").Count);
        // An exception thrown by the RowSelected callback must come out of the click rather than
        // be swallowed.
        await Assert.ThrowsAsync<InvalidOperationException>(() => cut.InvokeAsync(() => cut.Find(".data-container .rw-data-row").ClickAsync(new())));
    }

    [Fact]
    public async Task RwDataGrid_InCellEditorsWriteTheRowAndRaiseCellValueChanged()
    {
        using var ctx = new RxTestContext();
        // The text box's interop call is stubbed to return true so that the edit can complete.
        ctx.JSInterop.Setup<bool>("rwtext_setvalue", _ => true).SetResult(true);
        var rows = GridJobTests.Typed("RM", "FG");
        var changed = new List<C2024._01.CellClickEventArgs>();
        var cut = ctx.Render<RwDataGrid>(p => p
            .Add(x => x.ItemsSource, rows)
            .Add(x => x.Columns, [
                GridJobTests.Column("ItemName", "품명", "Text", null),
                GridJobTests.Column("ItemType", "구분", "Text", null).With(c =>
                {
                    c.FieldControlType = "ComboBox";
                    c.OptionData = new() { ["Editor-GroupCode"] = "ITEM_TYPE", ["Editor-DisplayField"] = "CodeName", ["Editor-ValueField"] = "CodeValue" };
                })])
            .Add(x => x.EditorMode, C2024._01.RwDataGridEditorMode.InCell)
            .Add(x => x.CellValueChanged, EventCallback.Factory.Create<C2024._01.CellClickEventArgs>(this, changed.Add)));

        var text = cut.FindComponents<RwTextBox>()[0];
        // This calls the text box's write-back directly, as if the user had typed the text.
        await cut.InvokeAsync(() => text.Instance.UI_To_ItemValue("새 품명"));
        Assert.Equal("새 품명", rows[0].ItemName);

        // 셀 콤보: 글자를 치면 목록이 열리고, 고른 코드가 행에 쓰인다
        var combo = cut.FindComponents<RwComboBox>()[1];
        await combo.InvokeAsync(() => combo.Find("input").FocusAsync(new()));
        await combo.InvokeAsync(() => combo.Find("input").InputAsync(new ChangeEventArgs { Value = "반" }));
        await combo.InvokeAsync(() => combo.Find("input").KeyUpAsync(new KeyboardEventArgs { Key = "반" }));
        Assert.Equal(["반제품"], combo.FindAll(".option-item").Select(o => o.TextContent));
        // ArrowDown highlights the only match and Enter picks it, which writes its code, SM, to
        // the row.
        await combo.InvokeAsync(() => combo.Find("input").KeyDownAsync(new KeyboardEventArgs { Key = "ArrowDown" }));
        await combo.InvokeAsync(() => combo.Find("input").KeyDownAsync(new KeyboardEventArgs { Key = "Enter" }));

        Assert.Equal("SM", rows[1].ItemType);
        // CellValueChanged fires once per edit, in edit order, carrying the edited column and the
        // row object.
        Assert.Equal([("ItemName", rows[0]), ("ItemType", rows[1])],
            changed.Select(e => (e.Column.FieldName, (RxMES.Core.Model.MM.ItemMaster)e.Item)));
    }
    /// <summary>
    /// Supplies decimal, int, nullable, DateTime and self-nested members so each column type and
    /// the dotted path "Sub.No" get an editor.
    /// </summary>
    public class Row
    {
        public decimal Price { get; set; }
        public int No { get; set; }
        public int? Qty { get; set; }
        public long? Total { get; set; }
        public bool? Use { get; set; }
        public DateTime At { get; set; }
        public Row Sub { get; set; }
    }

    [Fact]
    public async Task RsGrid_CellsShowAndEditByColumnType()
    {
        using var ctx = new RxTestContext();
        // Only the first row has a Sub object, so the "Sub.No" editor in that row has something to
        // write to.
        var rows = new List<Row> { new() { Price = 1234.5m, No = 1, At = new(2024, 1, 2, 9, 30, 0), Sub = new() }, new() { No = 2, Use = true } };
        var cut = ctx.Render<RsGrid<Row>>(p => p
            .Add(x => x.ItemsSource, rows)
            .Add(x => x.ColumnsSource, [
                GridJobTests.Column("Price", "단가", "Decimal", "System.Decimal").With(c => { c.Gc_Mask = "#,0.00"; c.Gc_ReadOnly = true; }),
                GridJobTests.Column("No", "번호", "Number", "System.Int32").With(c => c.SumFunctionType = "Sum"),
                GridJobTests.Column("Use", "사용", "Boolean", typeof(bool?).FullName),
                GridJobTests.Column("At", "시각", "DateTime2", "System.DateTime").With(c => c.Gc_ReadOnly = true),
                GridJobTests.Column("Sub.No", "하위", "Int", "System.Int32")])
            .Add(x => x.EditMode, true));
        var cells = cut.FindAll("tr.k-master-row")[0].QuerySelectorAll("td");

        // 마스크는 숫자 형식; 비어 있는 bool 은 꺼짐; 읽기 전용 날짜에는 편집기가 없다; 합계는 int 열도 더한다
        Assert.Equal(1234.5m.ToString("#,0.00"), cells[0].TextContent.Trim());
        Assert.False(cells[2].QuerySelector("input").HasAttribute("checked"));
        Assert.Null(cells[3].QuerySelector("input"));
        // The footer cell at index 1 sums the No column: 1 + 2 = 3.
        Assert.Equal("3", cut.FindAll("tfoot td")[1].TextContent.Trim());

        // 목록에 없는 형식의 편집기와 점 경로의 Int 편집기도 행에 쓴다
        await cut.InvokeAsync(() => cells[1].QuerySelector("input").ChangeAsync(new ChangeEventArgs { Value = "7" }));
        await cut.InvokeAsync(() => cells[4].QuerySelector("input").ChangeAsync(new ChangeEventArgs { Value = "9" }));
        // Both edits land on the first row: No becomes 7 and the nested Sub.No becomes 9.
        Assert.Equal((7, 9), (rows[0].No, rows[0].Sub.No));
    }

    [Fact]
    public async Task Grids_ExportNullableColumnsToAnXlsxFile()
    {
        using var ctx = new RxTestContext();
        // Loose mode returns defaults for module calls the test has not set up, so only the
        // recorded downloadFile calls matter.
        var download = ctx.JSInterop.SetupModule("./_content/Stubs/BlazorDownloadFile.js");
        download.Mode = JSRuntimeMode.Loose;
        // The second row leaves every nullable value null, and each null must export as an empty
        // cell.
        var rows = new List<Row> { new() { Qty = 5, Total = 50, Use = true }, new() };
        List<EntityFieldDetail> columns = [
            GridJobTests.Column("Qty", "수량", "Text", typeof(int?).FullName),
            GridJobTests.Column("Total", "합계", "Text", typeof(long?).FullName),
            GridJobTests.Column("Use", "사용", "Text", typeof(bool?).FullName)];

        var rs = ctx.Render<RsGrid<Row>>(p => p.Add(x => x.ItemsSource, rows).Add(x => x.ColumnsSource, columns));
        await rs.InvokeAsync(() => rs.Instance.ExportExcel());
        var rx = ctx.Render<RxDataGrid>(p => p.Add(x => x.ItemsSource, rows).Add(x => x.ColumnsSource, columns));
        await rx.InvokeAsync(() => rx.Instance.ExportExcel());

        var calls = download.Invocations["downloadFile"];
        // RsGrid and RxDataGrid each export once, so the recorded calls alternate between the two
        // grids.
        Assert.Equal(2, calls.Count);
        foreach (var call in calls)
        {
            Assert.EndsWith(".xlsx", (string)call.Arguments[0]);
            // The second argument holds the file bytes, which are read back with the first row
            // used as headers.
            var sheet = MiniExcel.Query(new MemoryStream((byte[])call.Arguments[1]), useHeaderRow: true).Cast<IDictionary<string, object>>().ToList();
            // Convert.ToString turns a missing value into "" and a true bool into "True".
            Assert.Equal([["5", "50", "True"], ["", "", ""]], sheet.Select(r => r.Values.Select(v => Convert.ToString(v)).ToArray()));
        }
    }

    [Fact]
    public async Task RsGrid_LinkPopupReportsTheClickedColumnAndSearchTakesTheLastWord()
    {
        using var ctx = new RxTestContext();
        // The main grid gets three items and the link popup gets its own list of two.
        var items = GridJobTests.Items(3);
        RsGridLinkItemChagnedEventArgs linked = null;
        // A one-shot action: OnStateChanged clears it before awaiting it, so the second word is
        // typed only once, while the first search is still running.
        Func<Task> whileSearching = null;
        IRenderedComponent<RsGrid<ItemMaster>> cut = null;
        cut = ctx.Render<RsGrid<ItemMaster>>(p => p
            .Add(x => x.ItemsSource, items)
            .Add(x => x.ColumnsSource, [
                GridJobTests.Column("ItemName", "품명", "Text", "System.String"),
                GridJobTests.Column("ItemCode", "품번", "Link-ItemCode", "System.String"),
                GridJobTests.Column("ItemSpec", "규격", "Text", "System.String").With(c => c.Gc_Hide = true)])
            .Add(x => x.GridName, "link-grid")
            .Add(x => x.IsShowSelectBox, true).Add(x => x.IsShowSelectedColumn, true)
            .Add(x => x.LinkItemSource, GridJobTests.Items(2))
            .Add(x => x.OnLinkItemChanged, EventCallback.Factory.Create<RsGridLinkItemChagnedEventArgs>(this, e => linked = e))
            .Add(x => x.OnStateChanged, EventCallback.Factory.Create<GridStateEventArgs<ItemMaster>>(this, async _ =>
            {
                var type = whileSearching;
                whileSearching = null;
                if (type != null) await type();
            })));
        // Typing is an input event followed by a key-up, the same pair of events the search box
        // reacts to.
        Task Type(string word) => cut.InvokeAsync(async () =>
        {
            await cut.Find("input[placeholder='Search Data']").InputAsync(new ChangeEventArgs { Value = word });
            await cut.Find("input[placeholder='Search Data']").KeyUpAsync(new KeyboardEventArgs { Key = "1" });
        });

        // 셀 번호(JS 의 td.cellIndex)는 체크 칸 뒤에서 세고, 숨긴 열은 칸이 없다
        await cut.InvokeAsync(() => cut.Instance.JS_CurrentCellChagned(1, 2));
        // The overlay id is built from GridName. Its first row is item IM001, which is reported
        // together with the column that opened the popup.
        await cut.InvokeAsync(() => cut.Find("#link-grid-overlay tr.k-master-row").ClickAsync(new()));
        Assert.Equal(("ItemCode", "IM001"), (linked.Column.FieldName, ((ItemMaster)linked.SelectedItem).ItemCode));

        // 검색하는 동안 친 글자도 검색된다
        whileSearching = () => Type("품목003");
        await Type("품목001");
        // The result is awaited for up to three seconds, because the search finishes
        // asynchronously. Rows inside the overlay are excluded.
        cut.WaitForAssertion(() => Assert.Equal(["품목003"], cut.FindAll("tr.k-master-row").Where(r => r.Closest("#link-grid-overlay") == null)
            .Select(r => r.QuerySelectorAll("td")[1].TextContent.Trim())), TimeSpan.FromSeconds(3));
    }

    /// <summary>
    /// Item gives the two-level path "Item.ItemName", and Due gives a DateTime editor.
    /// </summary>
    public class Line
    {
        public string ItemType { get; set; }
        public DateTime Due { get; set; }
        public ItemMaster Item { get; set; }
    }

    [Fact]
    public async Task RsGrid2_EditorsWriteTheRowAndTheGridIsDrawnWithItsName()
    {
        using var ctx = new RxTestContext();
        var lines = new System.Collections.ObjectModel.ObservableCollection<Line>(
            Enumerable.Range(1, 2).Select(i => new Line { ItemType = "RM", Due = new(2024, 2, i), Item = new() { ItemName = $"품목{i}" } }));
        List<EntityFieldDetail> columns = [
            GridJobTests.Column("Item.ItemName", "품명", "Text", null).With(c => c.Gc_Align = "Left"),
            GridJobTests.Column("ItemType", "구분", "ComboBox", null).With(c => { c.Gc_Align = "Left"; c.Gc_Code_Value = "ITEM_TYPE"; }),
            GridJobTests.Column("Due", "납기", "DateTime", null).With(c => c.Gc_Align = "Left")];
        // 그리드 스크립트는 첫 그림 뒤에 이름(클래스)으로 그리드를 찾는다
        string classAtInit = null;
        // The host is rendered empty first, so the init handler below can already refer to it when
        // the grid is added.
        var host = ctx.Render<CascadingValue<string>>(p => p.Add(x => x.Value, ""));
        // The class is read at the moment rsGrid_init is invoked, which proves the grid element
        // already carries its class when the script looks for it.
        ctx.JSInterop.SetupVoid("rsGrid_init", _ => { classAtInit = host.Find(".k-grid").ClassName; return true; }).SetVoidResult();
        host.Render(p => p.Add(x => x.Value, "").Add(x => x.ChildContent, b =>
        {
            b.OpenComponent<RsGrid2<Line>>(0);
            b.AddComponentParameter(1, "ItemsSource", lines);
            b.AddComponentParameter(2, "ColumnsSource", columns);
            b.AddComponentParameter(3, "EditMode", true);
            b.CloseComponent();
        }));
        await RxTestContext.Until(() => classAtInit != null);
        Assert.Contains("abcd1234", classAtInit);

        var grid = host.FindComponent<RsGrid2<Line>>();
        AngleSharp.Dom.IElement Cell(int row, int col) => grid.FindAll("tr.k-master-row")[row].QuerySelectorAll("td")[col];
        await grid.InvokeAsync(() => Cell(0, 0).QuerySelector("input").InputAsync(new ChangeEventArgs { Value = "새 품명" }));
        // The last button in the combo cell opens its list; a mouse-down on the option picks it
        // and writes the code SM.
        await grid.InvokeAsync(() => Cell(0, 1).QuerySelectorAll("button")[^1].MouseDownAsync(new()));
        await grid.InvokeAsync(() => Cell(0, 1).QuerySelectorAll("li").Single(li => li.TextContent == "반제품").MouseDownAsync(new()));
        await grid.InvokeAsync(() => Cell(0, 2).QuerySelector("input").ChangeAsync(new ChangeEventArgs { Value = "2025-03-04" }));
        Assert.Equal(("새 품명", "SM", new DateTime(2025, 3, 4)), (lines[0].Item.ItemName, lines[0].ItemType, lines[0].Due));

        // 편집 템플릿도 점 경로의 값을 행에 쓴다
        var edit = ctx.Render(grid.Instance.GetColumnEditTemplate(columns[0])(lines[1]));
        await edit.InvokeAsync(() => edit.Find("input").InputAsync(new ChangeEventArgs { Value = "다른 품명" }));
        Assert.Equal("다른 품명", lines[1].Item.ItemName);
    }
}
