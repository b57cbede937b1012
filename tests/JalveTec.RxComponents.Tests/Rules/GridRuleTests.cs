using Bunit;
using JalveTec.RxComponents.C2024_01;
using JalveTec.RxComponents.Tests.Jobs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using RxMES.Core.Model.System;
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
        string[] Names() => cut.FindAll(".rw-data-row").Select(r => r.QuerySelectorAll(".rw-cell")[1].TextContent.Trim()).ToArray();
        string[] Pages() => cut.FindAll(".rw-pager-content button span").Select(b => b.TextContent).ToArray();
        Task Click(Func<AngleSharp.Dom.IElement> find) => cut.InvokeAsync(() => find().ClickAsync(new()));
        AngleSharp.Dom.IElement Column(int i) => cut.FindAll(".rw-column")[i];

        // 값 필터 (단가 100, 300): 5 행, 3 행씩 2 쪽
        foreach (var value in new[] { "100", "300" })
            await Click(() => Column(2).QuerySelectorAll(".form-check").Single(f => f.TextContent.Trim() == value));
        Assert.Equal(["사과", "배추", "복숭아"], Names());
        Assert.Equal(["1", "2"], Pages());

        // 정렬은 쪽을 나누기 전에 모든 행에
        await Click(() => Column(2));
        await Click(() => Column(2));
        Assert.Equal(["배추", "참외", "사과"], Names());
        await Click(() => cut.FindAll(".rw-pager-content button span").Single(b => b.TextContent == "2").ParentElement);
        Assert.Equal(["복숭아", "포도"], Names());

        // 글자 필터로 행이 줄면 마지막 쪽으로
        await cut.InvokeAsync(() => Column(1).QuerySelector("input").ChangeAsync(new ChangeEventArgs { Value = "복" }));
        await cut.InvokeAsync(() => Column(1).QuerySelector("input").KeyUpAsync(new KeyboardEventArgs { Key = "Enter" }));
        Assert.Equal(["복숭아"], Names());
        await Click(() => Column(1).QuerySelector(".fa-xmark").ParentElement);
        Assert.Equal(["배추", "참외", "사과"], Names());

        // 그룹 막대에서 단가로 묶기: 보이는 쪽 안에서 묶는다
        var groupBar = cut.FindComponents<RxAutocompleted>()[1];
        await groupBar.InvokeAsync(() => groupBar.Find(".input-container").FocusInAsync(new()));
        await groupBar.InvokeAsync(() => groupBar.Find("input").ClickAsync(new()));
        await groupBar.InvokeAsync(() => groupBar.FindAll(".autocomplete-list li").Single(li => li.TextContent == "단가").MouseDownAsync(new()));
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
        var cut = ctx.Render<RxDataGrid>(p => p
            .Add(x => x.ItemsSource, GridJobTests.Typed("RM", "RM", "FG", "FG", "FG"))
            .Add(x => x.ColumnsSource, columns)
            .Add(x => x.UsePager, false));
        string[] Rows() => cut.FindAll("tbody tr").Select(r =>
        {
            var td = r.QuerySelectorAll("td").Select(c => c.TextContent.Trim()).ToArray();
            return r.ClassList.Contains("rx-row-group") ? $"[{td[0]}]"
                : r.ClassList.Contains("rx-row") ? td[1] + (r.QuerySelector("td").ClassList.Contains("rx-grid-cell-merge") ? "*" : "")
                : $"{td[2]} {td[3]}";
        }).ToArray();

        // 두 번째 RM 행의 구분 칸은 위 칸과 합쳐진다; 그룹이 바뀌는 행은 합치지 않는다
        Assert.Equal(["[RM]", "RM01", "RM02*", "소계 300", "[FG]", "FG03", "FG04*", "FG05*", "소계 1,200", "합계 1,500"], Rows());

        cut.Render(p => p.Add(x => x.UsePager, true).Add(x => x.PageSize, 2));
        Assert.DoesNotContain(Rows(), r => r.StartsWith("합계"));
        await cut.InvokeAsync(() => cut.FindAll(".k-pager button").Single(b => b.TextContent == "3").ClickAsync(new()));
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
        Assert.Equal(7, cut.FindAll(".content-container:not(.d-none) .rw-data-row").Count);
        await Assert.ThrowsAsync<InvalidOperationException>(() => cut.InvokeAsync(() => cut.Find(".data-container .rw-data-row").ClickAsync(new())));
    }

    [Fact]
    public async Task RwDataGrid_InCellEditorsWriteTheRowAndRaiseCellValueChanged()
    {
        using var ctx = new RxTestContext();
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
        await cut.InvokeAsync(() => text.Instance.UI_To_ItemValue("새 품명"));
        Assert.Equal("새 품명", rows[0].ItemName);

        // 셀 콤보: 글자를 치면 목록이 열리고, 고른 코드가 행에 쓰인다
        var combo = cut.FindComponents<RwComboBox>()[1];
        await combo.InvokeAsync(() => combo.Find("input").FocusAsync(new()));
        await combo.InvokeAsync(() => combo.Find("input").InputAsync(new ChangeEventArgs { Value = "반" }));
        await combo.InvokeAsync(() => combo.Find("input").KeyUpAsync(new KeyboardEventArgs { Key = "반" }));
        Assert.Equal(["반제품"], combo.FindAll(".option-item").Select(o => o.TextContent));
        await combo.InvokeAsync(() => combo.Find("input").KeyDownAsync(new KeyboardEventArgs { Key = "ArrowDown" }));
        await combo.InvokeAsync(() => combo.Find("input").KeyDownAsync(new KeyboardEventArgs { Key = "Enter" }));

        Assert.Equal("SM", rows[1].ItemType);
        Assert.Equal([("ItemName", rows[0]), ("ItemType", rows[1])],
            changed.Select(e => (e.Column.FieldName, (RxMES.Core.Model.MM.ItemMaster)e.Item)));
    }
}
