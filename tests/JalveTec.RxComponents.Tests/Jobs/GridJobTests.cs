/*
 * Drives the grid components with ItemMaster rows from small builders, both through DOM events and
 * through the public methods their scripts call. Checks cover paging, search, sorting and
 * grouping, edits written back into row objects with their change events, selection and row
 * callbacks, and Excel exports read back with MiniExcel. The field editor tests read and write
 * field sets in the system database. The item lookup tests use the item masters in
 * AppCommon.AppMD. MainLayout hosts the grids whose settings window or item popup belongs to the
 * layout.
 */
using Bunit;
using JalveTec.RsComponent;
using JalveTec.RxComponents.Component;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MiniExcelLibs;
using RxMES.Core.Model.MM;
using RxMES.Core.Model.System;
using JalveTec.RxControls.Components.Layout;
using Xunit;

namespace JalveTec.RxComponents.Tests.Jobs;

/// <summary>
/// Applies a setter and returns the same column, so a column can be adjusted inside a collection
/// expression.
/// </summary>
internal static class ColumnExtensions
{
    public static EntityFieldDetail With(this EntityFieldDetail column, Action<EntityFieldDetail> set)
    {
        set(column);
        return column;
    }
}

public class GridJobTests
{
    /// <summary>
    /// IDs run 1 to count, codes and names are padded to three digits, and price is ID × 100; for
    /// example Items(25)[20] is IM021 at 2100.
    /// </summary>
    internal static List<ItemMaster> Items(int count)
        => Enumerable.Range(1, count).Select(i => new ItemMaster { ItemID = i, ItemCode = $"IM{i:000}", ItemName = $"품목{i:000}", ItemSePrice = i * 100m }).ToList();

    /// <summary>
    /// title becomes the header text seen in exports; fieldType is a .NET type name or null.
    /// </summary>
    internal static EntityFieldDetail Column(string field, string title, string type, string fieldType)
        => new() { FieldName = field, ColumnName = title, Gc_Type = type, FieldType = fieldType };

    /// <summary>The rows the grid shows: the text of the given cell of each row.</summary>
    internal static string[] Cells(IRenderedComponent<IComponent> cut, int cell)
        => cut.FindAll("tr.k-master-row").Select(r => r.QuerySelectorAll("td")[cell].TextContent.Trim()).ToArray();

    [Fact]
    public async Task J17_RsGrid_PagesSearchesEditsACellAndExportsExcel()
    {
        using var ctx = new RxTestContext();
        var download = ctx.JSInterop.SetupModule("./_content/Stubs/BlazorDownloadFile.js");
        // Loose mode lets module calls that were not set up return defaults instead of failing.
        download.Mode = JSRuntimeMode.Loose;
        var items = Items(25);
        var edits = new List<RsGridEventArgs>();
        var cut = ctx.Render<RsGrid<ItemMaster>>(p => p
            .Add(x => x.ItemsSource, items)
            .Add(x => x.ColumnsSource, [
                Column("ItemCode", "코드", "Text", "System.String"),
                Column("ItemName", "품명", "Text", "System.String"),
                Column("ItemSePrice", "단가", "Decimal", "System.Decimal"),
                Column("ItemID", "번호", "Int", "System.Int32")])
            .Add(x => x.PageSize, 10)
            .Add(x => x.EditMode, true)
            .Add(x => x.IsShowExportExcel, true)
            .Add(x => x.OnCellValueChanged, EventCallback.Factory.Create<RsGridEventArgs>(this, edits.Add)));
        IRenderedComponent<IComponent> grid = cut;

        // PageSize 10 shows IM001 to IM010 first, and page two IM011 to IM020.
        Assert.Equal(Enumerable.Range(1, 10).Select(i => $"IM{i:000}"), Cells(grid, 0));

        await cut.InvokeAsync(() => cut.FindAll(".k-pager button").Single(b => b.TextContent == "2").ClickAsync(new()));
        Assert.Equal(Enumerable.Range(11, 10).Select(i => $"IM{i:000}"), Cells(grid, 0));

        // The text is entered, then a key-up starts the search; 품목02 matches names 품목020 to 품목025,
        // six rows on one page.
        await cut.InvokeAsync(() => cut.Find("input[placeholder='Search Data']").InputAsync(new ChangeEventArgs { Value = "품목02" }));
        await cut.InvokeAsync(() => cut.Find("input[placeholder='Search Data']").KeyUpAsync(new KeyboardEventArgs { Key = "2" }));
        // The filtered rows are retried for up to three seconds.
        cut.WaitForAssertion(() => Assert.Equal(["IM020", "IM021", "IM022", "IM023", "IM024", "IM025"], Cells(grid, 0)), TimeSpan.FromSeconds(3));

        // Row two of the filtered view is IM021, items[20]; its price cell parses 777 into the
        // decimal property and raises OnCellValueChanged with the property, value and row.
        await cut.InvokeAsync(() => cut.FindAll("tr.k-master-row")[1].QuerySelectorAll("td")[2].QuerySelector("input").ChangeAsync(new ChangeEventArgs { Value = "777" }));
        Assert.Equal(777m, items[20].ItemSePrice);
        var edit = Assert.Single(edits);
        Assert.Equal(("ItemSePrice", 777m), (edit.PropertyName, edit.Value));
        Assert.Same(items[20], edit.RowItem);
        // The ItemID column parses 42 as an int.
        await cut.InvokeAsync(() => cut.FindAll("tr.k-master-row")[1].QuerySelectorAll("td")[3].QuerySelector("input").ChangeAsync(new ChangeEventArgs { Value = "42" }));
        Assert.Equal((42, "ItemID", 42), (items[20].ItemID, edits[^1].PropertyName, edits[^1].Value));

        await cut.InvokeAsync(() => cut.Find("button.btn-active-success").ClickAsync(new()));
        // downloadFile receives the file bytes and the xlsx content type.
        var call = Assert.Single(download.Invocations["downloadFile"]);
        Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", call.Arguments[2]);
        var rows = MiniExcel.Query(new MemoryStream((byte[])call.Arguments[1]), useHeaderRow: true).Cast<IDictionary<string, object>>().ToList();
        // The export holds all 25 rows, not the filtered or paged view, with the column titles as
        // headers and the edited price; numeric cells read back as double.
        Assert.Equal(25, rows.Count);
        Assert.Equal(["코드", "품명", "단가", "번호"], rows[0].Keys);
        Assert.Equal(("IM021", "품목021", 777d), ((string)rows[20]["코드"], (string)rows[20]["품명"], Convert.ToDouble(rows[20]["단가"])));
    }

    [Fact]
    public async Task J18_RsGrid2_ShowsEditsSelectsAndDeletesARow()
    {
        using var ctx = new RxTestContext();
        // The delete handler removes the selected row from this collection, and the test
        // re-renders after DeleteRow before reading the rows.
        var items = new System.Collections.ObjectModel.ObservableCollection<ItemMaster>(Items(3));
        ItemMaster clicked = null;
        List<ItemMaster> selected = null;
        // Declared before rendering so the delete handler lambda can reach the instance.
        IRenderedComponent<RsGrid2<ItemMaster>> cut = null;
        cut = ctx.Render<RsGrid2<ItemMaster>>(p => p
            .Add(x => x.ItemsSource, items)
            .Add(x => x.ColumnsSource, [
                Column("ItemCode", "코드", "Text", null).With(c => { c.Gc_Align = "Left"; c.Remark = ""; }),
                Column("ItemName", "품명", "Text", null).With(c => c.Gc_Align = "Left"),
                Column("ItemSePrice", "단가", "Decimal", null).With(c => c.Gc_Align = "Right")])
            .Add(x => x.EditMode, true)
            .Add(x => x.OnRowClick_Event, i => clicked = i)
            .Add(x => x.SelectedItemChangedEvent, s => selected = s.ToList())
            .Add(x => x.DeleteHander, () => items.Remove(cut.Instance.SelectedItemss.Single())));
        IRenderedComponent<IComponent> grid = cut;

        Assert.Equal(["IM001", "IM002", "IM003"], Cells(grid, 0));
        // Decimal cells show two decimal places: 200 becomes 200.00.
        Assert.Equal("200.00", Cells(grid, 2)[1]);

        // The name is written into items[1] on input, without a change event.
        await cut.InvokeAsync(() => cut.FindAll("tr.k-master-row")[1].QuerySelectorAll("td")[1].QuerySelector("input").InputAsync(new ChangeEventArgs { Value = "새 품명" }));
        Assert.Equal("새 품명", items[1].ItemName);

        // Clicking a row raises the row click callback, makes that row the whole selection and
        // marks it k-selected.
        await cut.InvokeAsync(() => cut.FindAll("tr.k-master-row")[1].ClickAsync(new()));
        Assert.Same(items[1], clicked);
        Assert.Equal([items[1]], selected);
        Assert.Contains("k-selected", cut.FindAll("tr.k-master-row")[1].ClassName);

        // DeleteRow calls the delete handler, which removes the one selected row, IM002.
        await cut.InvokeAsync(cut.Instance.DeleteRow);
        cut.Render();
        Assert.Equal(["IM001", "IM003"], Cells(grid, 0));
    }

    /// <summary>
    /// Seven items with prices cycling 100, 200, 300, so the full sum is 100 + 200 + 300 + 100 +
    /// 200 + 300 + 100 = 1300.
    /// </summary>
    internal static List<ItemMaster> Fruits()
        => new[] { "사과", "바나나", "배추", "복숭아", "수박", "참외", "포도" }
            .Select((n, i) => new ItemMaster { ItemID = i + 1, ItemCode = $"IM{i + 1:000}", ItemName = n, ItemSePrice = (i % 3 + 1) * 100m }).ToList();

    [Fact]
    public async Task J19_RwDataGrid_SearchesByInitialsSortsPagesEditsMovesDragsAndExports()
    {
        using var ctx = new RxTestContext();
        // Text boxes push values to rwtext_setvalue; any arguments get true.
        ctx.JSInterop.Setup<bool>("rwtext_setvalue", _ => true).SetResult(true);
        var download = ctx.JSInterop.SetupModule("./_content/Stubs/BlazorDownloadFile.js");
        download.Mode = JSRuntimeMode.Loose;
        var items = Fruits();
        var selected = new List<C2024._01.CellClickEventArgs>();
        var changed = new List<C2024._01.CellClickEventArgs>();
        C2024._01.RowDragedEvent dragged = null;
        object doubled = null;
        var cut = ctx.Render<C2024_01.RwDataGrid>(p => p
            .Add(x => x.ItemsSource, items)
            .Add(x => x.Columns, [
                Column("ItemCode", "코드", "Text", null),
                Column("ItemName", "품명", "Text", null),
                Column("ItemSePrice", "단가", "Decimal", null).With(c => c.OptionData = new() { ["UseSum"] = "Sum" }),
                Column("ItemID", "번호", "Text", null).With(c => c.Template = row => b => b.AddContent(0, $"#{((ItemMaster)row).ItemID}"))])
            .Add(x => x.UseOptionToolBar, true).Add(x => x.UseSearchBar, true).Add(x => x.UseExcelDownBar, true)
            .Add(x => x.UseColumnsort, true).Add(x => x.UsePager, true).Add(x => x.PageSize, 3).Add(x => x.UseRowDragDrop, true)
            .Add(x => x.EditorMode, C2024._01.RwDataGridEditorMode.LikeExcel).Add(x => x.CursorMode, C2024._01.RwDataGridCursorMode.Cell)
            .Add(x => x.CellSelected, EventCallback.Factory.Create<C2024._01.CellClickEventArgs>(this, selected.Add))
            .Add(x => x.CellValueChanged, EventCallback.Factory.Create<C2024._01.CellClickEventArgs>(this, changed.Add))
            .Add(x => x.RowDraged, EventCallback.Factory.Create<C2024._01.RowDragedEvent>(this, e => dragged = e))
            .Add(x => x.RowDoubleClicked, EventCallback.Factory.Create<object>(this, r => doubled = r)));
        // Second cell of each visible data row, the name.
        string[] Names() => cut.FindAll(".data-container .rw-data-row").Select(r => r.QuerySelectorAll(".rw-cell")[1].TextContent.Trim()).ToArray();

        Assert.Equal(["사과", "바나나", "배추"], Names());
        // The ItemID column's template renders #1 instead of the raw value.
        Assert.Equal("#1", cut.Find(".data-container .rw-cell.rw-column-3").TextContent.Trim());
        // The price sum covers all seven rows, 1300, not just the three on page one.
        Assert.Equal("1300", cut.FindAll(".rw-sum-cell")[2].TextContent.Trim());

        // 검색: 초성 ㅂ → 바나나, 배추, 복숭아, 수박
        var search = cut.FindComponents<C2024_01.RwTextBox>()[0];
        // The first text box is the search bar; the initial ㅂ leaves four rows, three of them on
        // page one.
        await cut.InvokeAsync(() => search.Instance.UI_To_ItemValue("ㅂ"));
        cut.WaitForAssertion(() => Assert.Equal(["바나나", "배추", "복숭아"], Names()), TimeSpan.FromSeconds(3));

        // 단가 머리글 두 번: 내림차순 (같은 값은 원래 순서)
        await cut.InvokeAsync(() => cut.FindAll(".rw-column")[2].ClickAsync(new()));
        await cut.InvokeAsync(() => cut.FindAll(".rw-column")[2].ClickAsync(new()));
        // Filtered prices are 200, 300, 100 and 200; two clicks sort them 300, 200, 200, 100 with
        // the tied 200s in their earlier order, so page one is 배추, 바나나, 수박 and page two holds 복숭아.
        Assert.Equal(["배추", "바나나", "수박"], Names());
        await cut.InvokeAsync(() => cut.FindAll(".rw-pager-content button span").Single(b => b.TextContent == "2").ParentElement.ClickAsync(new()));
        Assert.Equal(["복숭아"], Names());
        await cut.InvokeAsync(() => cut.Find(".data-container .rw-data-row").DoubleClickAsync(new()));
        // The double-click callback receives the row object, items[3].
        cut.WaitForAssertion(() => Assert.Same(items[3], doubled));

        // 셀 클릭 → 그 셀에 편집기; 입력은 행에 쓰인다
        await cut.InvokeAsync(() => cut.FindAll(".data-container .rw-data-row")[0].QuerySelectorAll(".rw-cell")[1].ClickAsync(new()));
        // After the name cell is clicked, the editor is the second text box, after the search bar.
        var editor = cut.FindComponents<C2024_01.RwTextBox>()[1];
        await cut.InvokeAsync(() => editor.Instance.UI_To_ItemValue("천도복숭아"));
        Assert.Equal("천도복숭아", items[3].ItemName);
        // The edit reaches items[3] and raises one CellValueChanged with its column and row.
        Assert.Equal(("ItemName", items[3]), (changed.Single().Column.FieldName, (ItemMaster)changed.Single().Item));

        // 키보드 커서 (JS 가 MoveCursor2 를 부른다)
        await cut.InvokeAsync(() => cut.Instance.MoveCursor2("0", "2"));
        Assert.Equal(("ItemSePrice", items[3]), (selected[^1].Column.FieldName, (ItemMaster)selected[^1].Item));

        await cut.InvokeAsync(() => cut.Instance.OnRowDragEnd(4, 0, 2));
        // The drag event carries items[4] and the old and new indexes as passed.
        Assert.Equal((items[4], 0, 2), (dragged.RowData, dragged.OldIndex, dragged.NewIndex));

        // Excel: 검색·정렬된 모든 쪽의 행과 합계 행
        await cut.InvokeAsync(() => cut.Find(".fa-arrow-down-to-line").ParentElement.ClickAsync(new()));
        var bytes = (byte[])Assert.Single(download.Invocations["downloadFile"]).Arguments[1];
        var rows = MiniExcel.Query(new MemoryStream(bytes), useHeaderRow: true).Cast<IDictionary<string, object>>().ToList();
        Assert.Equal(["코드", "품명", "단가", "번호"], rows[0].Keys);
        // The export holds every filtered, sorted row across pages plus a sum row whose price is
        // 300 + 200 + 200 + 100 = 800, not 1300.
        Assert.Equal(["IM003", "IM002", "IM005", "IM004", "합계"], rows.Select(r => (string)r["코드"]));
        Assert.Equal(800d, Convert.ToDouble(rows[^1]["단가"]));

        // 널 허용 실수 열도 숫자로 내보낸다
        await cut.InvokeAsync(() => cut.Instance.RsExportExcelFile([Column("Value", "측정", "Decimal", typeof(double?).FullName)], new[] { new Reading(1.5) }));
        bytes = (byte[])download.Invocations["downloadFile"][^1].Arguments[1];
        Assert.Equal(1.5d, MiniExcel.Query(new MemoryStream(bytes), useHeaderRow: true).Cast<IDictionary<string, object>>().First()["측정"]);
    }

    /// <summary>
    /// Row type for the nullable double export.
    /// </summary>
    public record Reading(double? Value);

    [Fact]
    public async Task J20_RwDataGridFieldEditor_BuildsEditsSavesAndLoadsBackAFieldSet()
    {
        using var ctx = new RxTestContext();
        ctx.JSInterop.Setup<bool>("rwtext_setvalue", _ => true).SetResult(true);
        // A unique name keeps the saved field set apart; finally removes its details, then its
        // master, by that name.
        string name = "J20-" + Guid.NewGuid().ToString("N");
        var dac = JalveTec.Common.AppCommon.AppCommon.CreateBaseDac();
        var byName = new Dictionary<string, object> { ["@n"] = name };
        try
        {
            var cut = ctx.Render<C2024_01.RwDataGridFieldEditor>(p => p
                .Add(x => x.FieldItems, [Column("ItemCode", "품번", "Text", null), Column("ItemName", "품명", "Text", null)])
                .Add(x => x.ModelFullName, "RxMES.Core.Model.MM.ItemMaster"));
            // Finds a text box by the Path it edits.
            C2024_01.RwTextBox Box(string path) => cut.FindComponents<C2024_01.RwTextBox>().Select(c => c.Instance).First(t => t.Path == path);
            // Each field row has four cells, so cells / 4 counts the field rows; the long timeout
            // allows for the database load.
            cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".rw-cell").Count / 4), TimeSpan.FromSeconds(30));
            await cut.InvokeAsync(() => Box("Name").UI_To_ItemValue(name));

            // 필드 추가 → 필드 이름을 모델의 속성으로 고치면 형식을 찾는다; 첫 필드는 지운다
            await cut.InvokeAsync(() => cut.FindAll("button").First(b => b.TextContent.Contains("필드 추가")).ClickAsync(new()));
            // ItemSpec is a property of the model, so the editor reports that the path matches and
            // takes its type.
            await cut.InvokeAsync(() => Box("FieldName").UI_To_ItemValue("ItemSpec"));
            Assert.Contains("입력한 Path 정보가 일치합니다.", cut.Markup);
            await cut.InvokeAsync(() => cut.FindAll(".data-container .rw-data-row")[0].ClickAsync(new()));
            cut.WaitForAssertion(() => Assert.Equal("ItemCode", cut.Find(".card-header.px-5 .card-title").TextContent.Trim()), TimeSpan.FromSeconds(30));
            // The first row, ItemCode, is selected and then deleted before saving.
            await cut.InvokeAsync(() => cut.FindAll("button").First(b => b.TextContent.Contains("필드 삭제")).ClickAsync(new()));
            await cut.InvokeAsync(() => cut.FindAll("button").First(b => b.TextContent.Contains("저장")).ClickAsync(new()));

            var stored = await dac.ExecuteModels<RxMES.Core.Model.System.EntityFieldDetail>(
                "SELECT d.* FROM `system`.`EntityFieldDetail` d JOIN `system`.`EntityFieldMaster` m ON m.EmID = d.EmID WHERE m.Name = @n ORDER BY d.FieldIndex", byName);
            // The saved set keeps ItemName and ItemSpec numbered from 1, with the type found for
            // ItemSpec and ItemName's null type as given.
            Assert.Equal([("ItemName", 1, null), ("ItemSpec", 2, "System.String")], stored.Select(d => (d.FieldName, d.FieldIndex, d.FieldType)));

            // 이름으로 다시 읽기
            var again = ctx.Render<C2024_01.RwDataGridFieldEditor>(p => p.Add(x => x.EmName, name));
            again.WaitForAssertion(() => Assert.Equal(2, again.FindAll(".rw-cell").Count / 4), TimeSpan.FromSeconds(30));
            Assert.Contains("ItemSpec", again.FindAll(".data-container .rw-data-row")[1].TextContent);
        }
        finally
        {
            await dac.ExecuteNonQueryAsync("DELETE d FROM `system`.`EntityFieldDetail` d JOIN `system`.`EntityFieldMaster` m ON m.EmID = d.EmID WHERE m.Name = @n", byName);
            await dac.ExecuteNonQueryAsync("DELETE FROM `system`.`EntityFieldMaster` WHERE Name = @n", byName);
        }
    }

    /// <summary>
    /// Codes join the type and a two-digit index: RM, RM, FG, FG, FG give RM01, RM02, FG03, FG04,
    /// FG05.
    /// </summary>
    internal static List<ItemMaster> Typed(params string[] types)
        => types.Select((t, i) => new ItemMaster { ItemID = i + 1, ItemType = t, ItemCode = $"{t}{i + 1:00}", ItemName = $"품목{i + 1}", ItemSePrice = (i + 1) * 100m }).ToList();

    [Fact]
    public async Task J21_RxDataGrid_GroupsSearchesPagesEditsAndExports()
    {
        using var ctx = new RxTestContext();
        var download = ctx.JSInterop.SetupModule("./_content/Stubs/BlazorDownloadFile.js");
        download.Mode = JSRuntimeMode.Loose;
        var items = Typed("RM", "RM", "FG", "FG", "FG");
        var changes = new List<CellEventArgs>();
        var cut = ctx.Render<RxDataGrid>(p => p
            .Add(x => x.ItemsSource, items)
            .Add(x => x.ColumnsSource, [
                Column("ItemType", "구분", "Text", "System.String").With(c => { c.IsGroupColumn = true; c.Gc_ReadOnly = true; }),
                Column("ItemCode", "품번", "Text", "System.String").With(c => c.Gc_ReadOnly = true),
                Column("ItemName", "품명", "Text", "System.String")])
            .Add(x => x.PageSize, 2)
            .Add(x => x.Editable, true)
            .Add(x => x.IsShowSearchToolbar, true)
            .Add(x => x.IsShowExportExcel, true)
            .Add(x => x.CellValueChanged, changes.Add));
        // Group rows read as [text]; data rows are read by their second cell, the code.
        string[] Rows() => cut.FindAll("tbody tr").Select(r => r.ClassList.Contains("rx-row-group") ? "[" + r.TextContent.Trim() + "]" : r.QuerySelectorAll("td")[1].TextContent.Trim()).ToArray();

        // PageSize 2 counts data rows, and each page repeats its group header.
        Assert.Equal(["[RM]", "RM01", "RM02"], Rows());
        await cut.InvokeAsync(() => cut.FindAll(".k-pager button").Single(b => b.TextContent == "2").ClickAsync(new()));
        Assert.Equal(["[FG]", "FG03", "FG04"], Rows());

        // Row two on page two is FG04, items[3]; the event carries the old name and the new one.
        await cut.InvokeAsync(() => cut.FindAll("tbody tr.rx-row")[1].QuerySelectorAll("td")[2].QuerySelector("input").ChangeAsync(new ChangeEventArgs { Value = "새 품명" }));
        Assert.Equal("새 품명", items[3].ItemName);
        Assert.Equal(("품목4", "새 품명"), (changes.Single().CellValueState.OldValue, changes.Single().CellValueState.NewValue));

        // 2쪽에서 검색: 찾은 한 행은 1쪽에 그려진다
        await cut.InvokeAsync(() => cut.Find("input[placeholder='Search Data']").InputAsync(new ChangeEventArgs { Value = "새" }));
        await cut.InvokeAsync(() => cut.Find("input[placeholder='Search Data']").KeyUpAsync(new KeyboardEventArgs { Key = "새" }));
        // The one match is drawn under its group header.
        cut.WaitForAssertion(() => Assert.Equal(["[FG]", "FG04"], Rows()), TimeSpan.FromSeconds(3));

        await cut.InvokeAsync(() => cut.Find("button.btn-active-success").ClickAsync(new()));
        var bytes = (byte[])Assert.Single(download.Invocations["downloadFile"]).Arguments[1];
        var rows = MiniExcel.Query(new MemoryStream(bytes), useHeaderRow: true).Cast<IDictionary<string, object>>().ToList();
        Assert.Equal(["구분", "품번", "품명"], rows[0].Keys);
        // The export lists all five rows in source order, including the edited name.
        Assert.Equal(["품목1", "품목2", "품목3", "새 품명", "품목5"], rows.Select(r => (string)r["품명"]));
    }

    [Fact]
    public async Task J22_RxDataGridPopup_SearchesItemMastersAndHandsTheChoiceToTheCallback()
    {
        using var ctx = new RxTestContext();
        var cut = ctx.Render<RxDataGridPopup>();
        RxGridPopupState state = null;
        await cut.InvokeAsync(() =>
        {
            // ShowDialog opens the item master popup; the callback receives the state when the
            // dialog ends.
            cut.Instance.SetPopupType(RxGridPopupType.ItemMasters);
            cut.Instance.SetFitlerString("", null);
            cut.Instance.ShowDialog([], 30, s => state = s);
        });
        string[] Codes() => cut.FindAll("tbody tr.rx-row").Select(r => r.QuerySelectorAll("td")[1].TextContent.Trim()).ToArray();
        cut.WaitForAssertion(() => Assert.Equal(6, Codes().Length), TimeSpan.FromSeconds(5));

        // 창의 X로 닫으면 기다리던 대화가 바로 Denied로 끝나고, 곧바로 다시 연 대화는 그대로 기다린다
        await cut.InvokeAsync(() => cut.Find("[role=dialog] button[title=Close]").ClickAsync(new()));
        cut.WaitForAssertion(() => Assert.Equal(RxGridPopupResult.Denied, state?.Result), TimeSpan.FromSeconds(5));
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("[role=dialog]")), TimeSpan.FromSeconds(5));
        state = null;
        await cut.InvokeAsync(() => cut.Instance.ShowDialog([], 30, s => state = s));
        // The reopened dialog initialises the popup script a second time.
        cut.WaitForAssertion(() => Assert.Equal(2, ctx.JsCalls("rxgridpopup.init").Count), TimeSpan.FromSeconds(5));

        await cut.InvokeAsync(() => cut.Find("input[placeholder='Search Data']").InputAsync(new ChangeEventArgs { Value = "볼트" }));
        // Searching 볼트 leaves two codes.
        cut.WaitForAssertion(() => Assert.Equal(["FG-1001", "FG-1002"], Codes()), TimeSpan.FromSeconds(5));
        await cut.InvokeAsync(() => cut.FindAll("tbody tr.rx-row")[1].ClickAsync(new()));
        // Selecting the second row and pressing its button confirms with FG-1002.
        await cut.InvokeAsync(() => cut.FindAll("tbody tr.rx-row")[1].QuerySelector("button").ClickAsync(new()));

        cut.WaitForAssertion(() => Assert.Equal(RxGridPopupResult.Confirmed, state?.Result), TimeSpan.FromSeconds(5));
        Assert.Equal("FG-1002", ((ItemMaster)state.Item).ItemCode);

        // 여러 행: 체크한 행에 표시가 남고, 결과는 걸러진 목록 전체
        cut.Render(p => p.Add(x => x.IsMultiSelectMode, true));
        state = null;
        await cut.InvokeAsync(() => cut.Instance.ShowDialog([], 30, s => state = s));
        cut.WaitForAssertion(() => Assert.Equal(6, Codes().Length), TimeSpan.FromSeconds(5));
        await cut.InvokeAsync(() => cut.Find("input[placeholder='Search Data']").InputAsync(new ChangeEventArgs { Value = "RM" }));
        cut.WaitForAssertion(() => Assert.Equal(["RM-3001", "RM-3002", "RM-3003"], Codes()), TimeSpan.FromSeconds(5));
        // The checkbox sets IsSelectedItem on the shared AppMD instance, so finally resets it for
        // later tests.
        var picked = JalveTec.Common.AppCommon.AppCommon.AppMD.ItemMasters.Single(i => i.ItemCode == "RM-3002");
        try
        {
            await cut.InvokeAsync(() => cut.FindAll("tbody tr.rx-row")[1].QuerySelector("input[type=checkbox]").ChangeAsync(new ChangeEventArgs { Value = true }));
            await cut.InvokeAsync(() => cut.FindAll("button .indicator-label").Single(b => b.TextContent == "선택").ParentElement.ClickAsync(new()));

            cut.WaitForAssertion(() => Assert.Equal(RxGridPopupResult.Confirmed, state?.Result), TimeSpan.FromSeconds(5));
            // The result holds the whole filtered list, with only the checked item flagged.
            Assert.Equal(["RM-3001", "RM-3002", "RM-3003"], state.Items.Cast<ItemMaster>().Select(i => i.ItemCode));
            Assert.Equal([picked], state.Items.Cast<ItemMaster>().Where(i => i.IsSelectedItem));
        }
        finally
        {
            picked.IsSelectedItem = false;
        }
    }

    [Fact]
    public async Task J17_RsGrid_CtrlF12OpensTheGridSettingsThroughTheLayout()
    {
        using var ctx = new RxTestContext();
        var layout = ctx.Render<MainLayout>(p => p.Add(x => x.Body, b =>
        {
            b.OpenComponent<RsGrid<ItemMaster>>(0);
            b.AddComponentParameter(1, "ItemsSource", (IList<ItemMaster>)Items(3));
            b.AddComponentParameter(2, "ColumnsSource", new List<EntityFieldDetail> { Column("ItemCode", "품번", "Text", "System.String").With(c => c.EmID = 1) });
            b.AddComponentParameter(3, "GridName", "item-grid");
            b.CloseComponent();
        }));

        // Ctrl+F12 on the grid card opens the layout's settings window.
        await layout.InvokeAsync(() => layout.Find(".card").KeyUpAsync(new KeyboardEventArgs { CtrlKey = true, Code = "F12" }));

        // 레이아웃의 설정 창이 열리고, 편집기가 열의 EmID(1) 필드셋을 DB 에서 읽는다
        Assert.DoesNotContain("d-none", layout.Find(".rw-window").ClassName);
        // Three field rows of four cells each are loaded for EmID 1.
        layout.WaitForAssertion(() => Assert.Equal(3, layout.FindAll(".rw-window .rw-cell").Count / 4), TimeSpan.FromSeconds(30));
        Assert.Contains("(ItemMaster.Search)", layout.Find(".rw-window .card-title").TextContent);
    }

    /// <summary>
    /// Row type with a code field and an item field for the lookup column to fill.
    /// </summary>
    public class OrderLine
    {
        public string ItemCode { get; set; }
        public ItemMaster Item { get; set; }
    }

    [Fact]
    public async Task J21_RxDataGrid_ItemLookupCellFindsByCodeOrPicksThroughTheLayoutPopup()
    {
        using var ctx = new RxTestContext();
        var lines = new List<OrderLine> { new(), new() };
        var changes = new List<CellEventArgs>();
        var layout = ctx.Render<MainLayout>(p => p.Add(x => x.Body, b =>
        {
            b.OpenComponent<RxDataGrid>(0);
            b.AddComponentParameter(1, "ItemsSource", lines);
            // The lookup writes the chosen item into Item and its code into ItemCode, and shows
            // Item.ItemName in the cell.
            b.AddComponentParameter(2, "ColumnsSource", new List<EntityFieldDetail> { Column("ItemCode", "품목", "SearchItem", null).With(c =>
                { c.SearchPopupType = "ItemMaster"; c.TargetModelField = "Item"; c.TargetValueField = "ItemCode"; c.TargetDisplayField = "Item.ItemName"; }) });
            b.AddComponentParameter(3, "Editable", true);
            b.AddComponentParameter(4, "CellValueChanged", (Action<CellEventArgs>)changes.Add);
            b.AddComponentParameter(5, "IsShowSearchToolbar", true);
            b.AddComponentParameter(6, "SelectionMode", RxGridSelectionMode.SingleRow);
            b.CloseComponent();
        }));
        var grid = layout.FindComponent<RxDataGrid>();

        // 코드가 정확히 맞으면 창 없이 고른다
        Assert.Equal(RxGridPopupResult.Confirmed, await grid.InvokeAsync(() => grid.Instance.ShowSearchItemPopup(0, 0, ["FG-1002"])));
        Assert.Equal(("FG-1002", "볼트 M8"), (lines[0].ItemCode, lines[0].Item.ItemName));

        // "볼트" 는 두 품목: 레이아웃의 품목 창이 열리고, 고른 품목이 행에 들어간다
        var asked = grid.InvokeAsync(() => grid.Instance.ShowSearchItemPopup(1, 0, ["볼트"]));
        var popup = layout.FindComponent<RxDataGridPopup>();
        popup.WaitForAssertion(() => Assert.Equal(2, popup.FindAll("tbody tr.rx-row").Count), TimeSpan.FromSeconds(5));
        await popup.InvokeAsync(() => popup.FindAll("tbody tr.rx-row")[0].ClickAsync(new()));
        await popup.InvokeAsync(() => popup.FindAll("tbody tr.rx-row")[0].QuerySelector("button").ClickAsync(new()));

        // The lookup task completes Confirmed once the choice is made, within five seconds.
        Assert.Equal(RxGridPopupResult.Confirmed, await asked.WaitAsync(TimeSpan.FromSeconds(5)));
        Assert.Equal(("FG-1001", "볼트 M6"), (lines[1].ItemCode, lines[1].Item.ItemName));
        // Each fill raises CellValueChanged with the new code.
        Assert.Equal(["FG-1002", "FG-1001"], changes.Select(c => (string)c.CellValueState.NewValue));
        Assert.Equal("볼트 M6", grid.FindAll("tbody tr.rx-row")[1].QuerySelector("span.text-truncate").TextContent);

        // 검색으로 두 번째 줄만 남으면, 스크립트가 넘기는 행 번호(data-row-item-index)는 걸러진 목록의 번호다
        await grid.InvokeAsync(() => grid.Find("input[placeholder='Search Data']").InputAsync(new ChangeEventArgs { Value = "1001" }));
        await grid.InvokeAsync(() => grid.Find("input[placeholder='Search Data']").KeyUpAsync(new KeyboardEventArgs { Key = "1" }));
        grid.WaitForAssertion(() => Assert.Single(grid.FindAll("tbody tr.rx-row")), TimeSpan.FromSeconds(3));
        int row = int.Parse(grid.Find("tbody tr.rx-row").GetAttribute("data-row-item-index"));
        await grid.InvokeAsync(() => grid.Instance.ClearCellValue(row, 0));
        Assert.Equal((null, "볼트 M8"), (lines[1].Item, lines[0].Item.ItemName));
        var item = JalveTec.Common.AppCommon.AppCommon.AppMD.ItemMasters.First(i => i.ItemCode != "FG-1002");
        // SelectItemMaster fills the row by ItemID.
        await grid.InvokeAsync(() => grid.Instance.SelectItemMaster(row, 0, item.ItemID));
        Assert.Equal(item.ItemID, lines[1].Item.ItemID);
        await grid.InvokeAsync(() => grid.Instance.ShowSearchItemPopup(row, 0, ["FG-1002"]));
        Assert.Equal(("FG-1002", "볼트 M8"), (lines[1].ItemCode, lines[1].Item.ItemName));
        await grid.InvokeAsync(() => grid.Instance.SelectRow(row));
        Assert.Same(lines[1], grid.Instance.SelectedRows.Single().Item);
    }

    [Fact]
    public async Task J19_RwDataGrid_FieldEditorWindowLoadsTheColumnsFieldSet()
    {
        using var ctx = new RxTestContext();
        var cut = ctx.Render<C2024_01.RwDataGrid>(p => p
            .Add(x => x.ItemsSource, Fruits())
            .Add(x => x.Columns, [Column("ItemCode", "품번", "Text", null).With(c => c.EmID = 1)]));
        // The field editor is not created until it is shown.
        Assert.Empty(cut.FindComponents<C2024_01.RwDataGridFieldEditor>());

        // 그리드 스크립트가 부르는 ShowFieldEditor: 창을 열고, 편집기는 열의 EmID 로 필드셋을 읽는다
        await cut.InvokeAsync(cut.Instance.ShowFieldEditor);

        Assert.DoesNotContain("d-none", cut.Find(".rw-window").ClassName);
        // The editor loads three fields for EmID 1; the first text node of each name cell is read.
        cut.WaitForAssertion(() => Assert.Equal(["ItemCode", "ItemName", "ItemSpec"],
            cut.FindAll(".rw-window .rw-cell.rw-column-1").Select(c => c.QuerySelector(".text-gray-800").FirstChild.TextContent.Trim())), TimeSpan.FromSeconds(30));
    }
}
