/*
 * Tests selection rules for the RxAutocompleted and RwComboBox input components. Each test binds
 * the component to an ItemMaster through ItemSource and the Path "ItemType", so a selection is
 * checked by reading back the code string on that item. The code lists come from
 * Input2024JobTests.Codes, which is given "value:name" pairs. Events are fired in the order a user
 * would cause them, with focus or focus-in first, then input, key and mouse events.
 */
using Bunit;
using JalveTec.RxComponents._2024._01;
using JalveTec.RxComponents.C2024._01;
using JalveTec.RxComponents.C2024_01;
using JalveTec.RxComponents.Tests.Jobs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using RxMES.Core.Model.BS;
using RxMES.Core.Model.MM;
using Xunit;
using Mode = JalveTec.RxComponents.C2024_01.RxAutocompleted.SelectionMode;

namespace JalveTec.RxComponents.Tests.Rules;

public class Input2024RuleTests
{
    /// <summary>
    /// Single modes replace the selection, so picking A gives "A" and removing it gives "".
    /// Multiple modes append, so picking A gives "B;A" and removing the first tag, B, leaves "A".
    /// </summary>
    [Theory]
    [InlineData(Mode.Single, "A", "")]
    [InlineData(Mode.SingleTagify, "A", "")]
    [InlineData(Mode.SingleSelector, "A", "")]
    [InlineData(Mode.Multiple, "B;A", "A")]
    [InlineData(Mode.MultipleTagify, "B;A", "A")]
    [InlineData(Mode.MultipleSelector, "B;A", "A")]
    public async Task RxAutocompleted_EachModeKeepsTheCodeStringOfItsSelection(Mode mode, string afterPick, string afterRemove)
    {
        using var ctx = new RxTestContext();
        // 빈 조각과 목록에 없는 코드(Z)는 버린다
        var item = new ItemMaster { ItemType = "B;;Z" };
        var values = new List<string>();
        var cut = ctx.Render<RxAutocompleted>(p => p
            .Add(x => x.Mode, mode)
            .Add(x => x.SetSeparator, ';')
            .Add(x => x.ItemsSource, Input2024JobTests.Codes("A:사과", "B:바나나", "C:체리"))
            .Add(x => x.ValueField, "CodeValue")
            .Add(x => x.DisplayField, "CodeName")
            .Add(x => x.ItemSource, item)
            .Add(x => x.Path, "ItemType")
            .Add(x => x.ValueChanged, EventCallback.Factory.Create<RxAutocompletedEvent>(this, e => values.Add(e.Values))));

        // Only B is in the list, so the initial "B;;Z" shows just one tag.
        Assert.Equal(["바나나"], cut.FindAll(".tag-text").Select(t => t.TextContent));

        await cut.InvokeAsync(() => cut.Find(".input-container").FocusInAsync(new()));
        await cut.InvokeAsync(() => cut.Find("input").ClickAsync(new()));
        // 이미 고른 항목은 목록에 없다
        Assert.Equal(["사과", "체리"], cut.FindAll(".autocomplete-list li").Select(li => li.TextContent));

        await cut.InvokeAsync(() => cut.FindAll(".autocomplete-list li")[0].MouseDownAsync(new()));
        Assert.Equal(afterPick, item.ItemType);
        // 고르면 목록이 닫힌다
        Assert.Empty(cut.FindAll(".autocomplete-list"));

        // The first tag is the only tag in single modes and the B tag in multiple modes.
        await cut.InvokeAsync(() => cut.FindAll(".tag button")[0].ClickAsync(new()));
        Assert.Equal(afterRemove, item.ItemType);
        // ValueChanged fires once per change, carrying the whole code string each time.
        Assert.Equal([afterPick, afterRemove], values);
    }

    [Fact]
    public async Task RwComboBox_OptionsComeInPagesOfAHundredAndFilteringStartsOver()
    {
        using var ctx = new RxTestContext();
        // The 250 codes are 0 to 249, named 품목000 to 품목249.
        var codes = Input2024JobTests.Codes(Enumerable.Range(0, 250).Select(i => $"{i}:품목{i:000}").ToArray());
        var cut = ctx.Render<RwComboBox>(p => p
            .Add(x => x.ItemsSource, codes)
            .Add(x => x.ValueField, "CodeValue")
            .Add(x => x.DisplayField, "CodeName")
            .Add(x => x.ItemSource, new ItemMaster())
            .Add(x => x.Path, "ItemType"));

        await cut.InvokeAsync(() => cut.Find("input").FocusAsync(new()));
        string[] Shown() => cut.FindAll(".option-item:not(.load-more)").Select(o => o.TextContent).ToArray();

        Assert.Equal(("품목000", "품목099", 100), (Shown()[0], Shown()[^1], Shown().Length));
        await cut.InvokeAsync(() => cut.Find(".load-more").ClickAsync(new()));
        // A load-more click replaces the shown options with the next 100 rather than adding to
        // them.
        Assert.Equal(("품목100", "품목199", 100), (Shown()[0], Shown()[^1], Shown().Length));
        await cut.InvokeAsync(() => cut.Find(".load-more").ClickAsync(new()));
        // The third page holds the remaining 50, and no load-more entry follows.
        Assert.Equal(("품목200", "품목249", 50), (Shown()[0], Shown()[^1], Shown().Length));
        Assert.Empty(cut.FindAll(".load-more"));

        await cut.InvokeAsync(() => cut.Find("input").InputAsync(new ChangeEventArgs { Value = "품목24" }));
        await cut.InvokeAsync(() => cut.Find("input").KeyUpAsync(new KeyboardEventArgs { Key = "4" }));
        // "품목24" matches 240 to 249, which is 10 options and so fits on one page.
        Assert.Equal(Enumerable.Range(240, 10).Select(i => $"품목{i}"), Shown());
        Assert.Empty(cut.FindAll(".load-more"));

        // 거른 결과가 100 건을 넘으면 다음 쪽도 거른 결과에서 온다
        await cut.InvokeAsync(() => cut.Find("input").InputAsync(new ChangeEventArgs { Value = "1" }));
        await cut.InvokeAsync(() => cut.Find("input").KeyUpAsync(new KeyboardEventArgs { Key = "1" }));
        await cut.InvokeAsync(() => cut.Find(".load-more").ClickAsync(new()));
        Assert.Equal(codes.Select(c => c.CodeName).Where(n => n.Contains('1')).Skip(100), Shown());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task RwComboBox_EscapeAndF3KeepTheListClosedAndAClickedOptionStaysChosen(bool gridCellMode)
    {
        using var ctx = new RxTestContext();
        var item = new ItemMaster();
        var events = new List<RxComboBoxEvent>();
        var cut = ctx.Render<RwComboBox>(p => p
            .Add(x => x.ItemsSource, Input2024JobTests.Codes("A:사과", "B:배", "C:배"))
            .Add(x => x.ValueField, "CodeValue")
            .Add(x => x.DisplayField, "CodeName")
            .Add(x => x.GridCellMode, gridCellMode)
            .Add(x => x.ItemSource, item)
            .Add(x => x.Path, "ItemType")
            .Add(x => x.ValueChanged, EventCallback.Factory.Create<RxComboBoxEvent>(this, events.Add)));
        await cut.InvokeAsync(() => cut.Find("input").FocusAsync(new()));
        // This types 배 and then raises key-up with the given key, so the list's reaction to that
        // key can be checked.
        async Task TypeThenKeyUp(string key)
        {
            await cut.InvokeAsync(() => cut.Find("input").InputAsync(new ChangeEventArgs { Value = "배" }));
            await cut.InvokeAsync(() => cut.Find("input").KeyUpAsync(new KeyboardEventArgs { Key = key }));
        }

        foreach (var key in new[] { "Escape", "F3" })
        {
            await TypeThenKeyUp("배");
            Assert.Equal(2, cut.FindAll(".option-item").Count);
            // The key-down for Escape or F3, followed by a key-up of the same key, must leave the
            // list closed, even though the text still matches two options.
            await cut.InvokeAsync(() => cut.Find("input").KeyDownAsync(new KeyboardEventArgs { Key = key }));
            await TypeThenKeyUp(key);
            Assert.Empty(cut.FindAll(".options-container"));
        }

        // 같은 이름의 둘째 "배"를 누른 뒤 자리를 떠나도(blur) 첫째로 바뀌지 않고, 알림도 한 번이다
        await TypeThenKeyUp("배");
        await cut.InvokeAsync(() => cut.FindAll(".option-item")[1].ClickAsync(new()));
        // The blur must not look the choice up again by name, which would land on B.
        await cut.InvokeAsync(() => cut.Find("input").BlurAsync(new()));
        Assert.Equal("C", item.ItemType);
        Assert.Equal(["C"], events.Select(e => e.Value));
    }

    [Fact]
    public async Task RxAutocompleted_TypedTextBecomesACustomCodeOnlyWhenNoItemShowsIt()
    {
        using var ctx = new RxTestContext();
        // The item starts with an empty code string.
        var item = new ItemMaster { ItemType = "" };
        var cut = ctx.Render<RxAutocompleted>(p => p
            .Add(x => x.Mode, Mode.Multiple)
            .Add(x => x.AllowCustomInput, true)
            .Add(x => x.FilterFields, "CodeValue")
            // 이름 없는 품목(DUR)은 코드로만 찾아진다
            .Add(x => x.ItemsSource, Input2024JobTests.Codes("A:사과", "B:바나나").Append(new GroupCodeItem { CodeValue = "DUR" }).ToList())
            .Add(x => x.ValueField, "CodeValue")
            .Add(x => x.DisplayField, "CodeName")
            .Add(x => x.ItemSource, item)
            .Add(x => x.Path, "ItemType"));
        await cut.InvokeAsync(() => cut.Find(".input-container").FocusInAsync(new()));

        // Each call waits until the list shows exactly the expected entries before pressing Enter,
        // which then takes the first entry.
        async Task TypeAndEnter(string text, string[] listed)
        {
            await cut.InvokeAsync(() => cut.Find("input").InputAsync(new ChangeEventArgs { Value = text }));
            await cut.InvokeAsync(() => cut.Find("input").KeyDownAsync(new KeyboardEventArgs { Key = text[^1..] }));
            cut.WaitForAssertion(() => Assert.Equal(listed, cut.FindAll(".autocomplete-list li").Select(li => li.TextContent)), TimeSpan.FromSeconds(3));
            await cut.InvokeAsync(() => cut.Find("input").KeyDownAsync(new KeyboardEventArgs { Key = "Enter" }));
        }

        // No item is named 두리안, so the typed text itself is the only entry and becomes a custom
        // code.
        await TypeAndEnter("두리안", ["두리안"]);
        Assert.Equal("두리안", item.ItemType);
        // 부모가 다시 그려도 새 코드는 선택에 남는다
        cut.Render();
        Assert.Equal(["두리안"], cut.FindAll(".tag-text").Select(t => t.TextContent));
        // 목록에 있는 이름은 새 코드를 만들지 않고 그 항목을 고른다
        await TypeAndEnter("사과", ["사과"]);
        // SetSeparator is not set here, and the codes are joined with commas.
        Assert.Equal("두리안,A", item.ItemType);
        // 이름 없는 품목이 걸려도 친 글자는 새 코드로 뜬다
        await TypeAndEnter("DU", ["", "DU"]);
        Assert.Equal("두리안,A,DUR", item.ItemType);
    }
}
