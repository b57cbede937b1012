/*
 * Tests several Blazor input components with bUnit. Each test renders one component in its own
 * RxTestContext and drives it with DOM events dispatched through InvokeAsync, so handlers and
 * re-renders run on the renderer's dispatcher. Each test then checks the bound model property, the
 * callbacks raised, the rendered markup and the JavaScript interop calls. Codes is the one shared
 * helper; it builds the code lists that the list components bind to.
 */
using Bunit;
using JalveTec.RxComponents.C2024._01;
using JalveTec.RxComponents.C2024_01;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using RxMES.Core.Model.BS;
using RxMES.Core.Model.MM;
using JalveTec.RxComponents._2024._01;
using Xunit;

namespace JalveTec.RxComponents.Tests.Jobs;

public class Input2024JobTests
{
    /// <summary>
    /// Splits each "value:name" pair on ':'. For example, "A:사과" becomes CodeValue "A" and CodeName
    /// "사과". A pair with no colon throws on p[1], and anything after a second colon is dropped.
    /// </summary>
    internal static List<GroupCodeItem> Codes(params string[] pairs)
        => pairs.Select(p => p.Split(':')).Select(p => new GroupCodeItem { CodeValue = p[0], CodeName = p[1] }).ToList();

    [Fact]
    public async Task J26_RxAutocompleted_ArrowKeysMoveToAnIdentifiedRowAndEnterBindsTheCode()
    {
        // The using declaration disposes the context, and the rendered component with it, when the
        // test ends.
        using var ctx = new RxTestContext();
        // ItemType starts empty, so the "B" asserted later can only come from the Enter key
        // binding the highlighted row.
        var item = new ItemMaster { ItemType = "" };
        RxAutocompletedEvent changed = null;
        var cut = ctx.Render<RxAutocompleted>(p => p
            .Add(x => x.Mode, RxAutocompleted.SelectionMode.Single)
            .Add(x => x.ItemsSource, Codes("A:사과", "B:바나나", "C:체리"))
            .Add(x => x.ValueField, "CodeValue")
            .Add(x => x.DisplayField, "CodeName")
            .Add(x => x.ItemSource, item)
            .Add(x => x.Path, "ItemType")
            .Add(x => x.ValueChanged, EventCallback.Factory.Create<RxAutocompletedEvent>(this, e => changed = e)));

        // Focus-in goes to the container, not the input, before any key is pressed.
        await cut.InvokeAsync(() => cut.Find(".input-container").FocusInAsync(new()));
        foreach (var key in new[] { "ArrowDown", "ArrowDown", "ArrowDown" })
            await cut.InvokeAsync(() => cut.Find("input").KeyDownAsync(new KeyboardEventArgs { Key = key }));

        // 첫 ArrowDown 은 목록을 열고, 다음 두 번은 0 → 1 로 옮긴다: 그 행이 id 로 찾아지고 JS 가 그 id 로 스크롤한다
        Assert.Contains("selected", cut.Find("#autocomplete-item-1").ClassName);
        // Exactly two scroll calls are expected, in highlight order, so the ArrowDown that only
        // opens the list must not scroll.
        Assert.Equal(["autocomplete-item-0", "autocomplete-item-1"], ctx.JsCalls("scrollIntoViewIfNeeded").Select(a => (string)a[0]));

        await cut.InvokeAsync(() => cut.Find("input").KeyDownAsync(new KeyboardEventArgs { Key = "Enter" }));

        // Enter writes the highlighted row's ValueField value into the property that Path names on
        // ItemSource. The tag then shows its DisplayField text.
        Assert.Equal("B", item.ItemType);
        Assert.Equal("B", changed.Values);
        Assert.Equal("바나나", cut.Find(".tag-text").TextContent);
    }

    [Fact]
    public async Task J23_RwPager_PageButtonsAndPageSizeRaiseTheirEvents()
    {
        using var ctx = new RxTestContext();
        var pages = new List<int>();
        var sizes = new List<int>();
        // 95 items at 20 per page leave a last page of 15, which still counts as page 5.
        var cut = ctx.Render<RwPager>(p => p
            .Add(x => x.ItemsCount, 95)
            .Add(x => x.PageSize, 20)
            .Add(x => x.PageSelected, EventCallback.Factory.Create<int>(this, pages.Add))
            .Add(x => x.PageSizeChanged, EventCallback.Factory.Create<int>(this, sizes.Add)));

        // 95 건 / 20 = 5 쪽
        Assert.Equal(["1", "2", "3", "4", "5"], cut.FindAll(".rw-pager-content button span").Select(b => b.TextContent));
        // The third span reads "3". Its parent button is clicked because the click handler sits on
        // the button.
        await cut.InvokeAsync(() => cut.FindAll(".rw-pager-content button span")[2].ParentElement.ClickAsync(new()));
        // The last button is not among the numbered spans, yet it raises page 5, the final page.
        await cut.InvokeAsync(() => cut.FindAll(".rw-pager-content button").Last().ClickAsync(new()));

        Assert.Equal([3, 5], pages);
        // This index runs over all buttons, numbered or not. Adding buttons before the page
        // numbers would shift it.
        Assert.Contains("active", cut.FindAll(".rw-pager-content button")[6].ClassName);

        await cut.InvokeAsync(() => cut.Find("input").FocusAsync(new()));
        // Exactly one option must read "50"; Single throws if the size list holds it twice or not
        // at all.
        await cut.InvokeAsync(() => cut.FindAll(".option-item").Single(o => o.TextContent == "50").ClickAsync(new()));

        Assert.Equal([50], sizes);
    }

    [Fact]
    public async Task J24_RwTextBox_JsValueBindsParsedValueAndRaisesValueChanged()
    {
        using var ctx = new RxTestContext();
        // Gives the component's rwtext_setvalue calls a configured bool result.
        ctx.JSInterop.Setup<bool>("rwtext_setvalue", _ => true).SetResult(true);
        var item = new ItemMaster { ItemSePrice = 1234m };
        object changed = null;
        var cut = ctx.Render<RwTextBox>(p => p
            .Add(x => x.Type, RwTextBoxType.Decimal)
            .Add(x => x.ItemSource, item)
            .Add(x => x.Path, "ItemSePrice")
            .Add(x => x.ValueChanged, EventCallback.Factory.Create<object>(this, v => changed = v)));

        Assert.Single(ctx.JsCalls("rwtext_init"));
        // The second argument is the text pushed to the input: 1234m is shown with a group
        // separator.
        Assert.Equal("1,234", ctx.JsCalls("rwtext_setvalue").Last()[1]);

        // Calls the method that the JS input path would reach, and returns the text shown. The
        // model keeps 2345.5, while the display rounds it to "2,346".
        var shown = await cut.InvokeAsync(() => cut.Instance.UI_To_ItemValue("2345.5"));

        Assert.Equal("2,346", shown);
        Assert.Equal(2345.5m, item.ItemSePrice);
        Assert.Equal(2345.5m, changed);

        // Called outside InvokeAsync; the test only counts the resulting rwtext_setfocus call.
        cut.Instance.Focus();
        Assert.Single(ctx.JsCalls("rwtext_setfocus"));

        // @bind-Value 처럼 부모가 ValueChanged 안에서 새 값으로 다시 그려도, 치는 중인 "123." 은
        // 다시 밀려 들어오지 않는다 (끝의 점이 남는다)
        IRenderedComponent<RwTextBox> bound = null;
        // The callback reads bound, which is assigned only when Render returns. Each ValueChanged
        // re-renders the component with the new Value.
        bound = ctx.Render<RwTextBox>(p => p
            .Add(x => x.Type, RwTextBoxType.Decimal)
            .Add(x => x.Value, 1m)
            .Add(x => x.ValueChanged, EventCallback.Factory.Create<object>(this, v => bound.Render(q => q.Add(x => x.Value, v)))));
        // Push count taken before typing, so the check two lines down only covers pushes made by
        // that input.
        var pushed = ctx.JsCalls("rwtext_setvalue").Count;
        Assert.Equal("123.", await bound.InvokeAsync(() => bound.Instance.UI_To_ItemValue("123.")));
        // The value is parsed to 123m even though the text keeps its trailing dot.
        Assert.Equal(123m, bound.Instance.Value);
        Assert.Equal(pushed, ctx.JsCalls("rwtext_setvalue").Count);

        // 라디오 목록을 거둬도(null) 그린다
        var radio = ctx.Render<RwTextBox>(p => p.Add(x => x.Type, RwTextBoxType.RadioGroup).Add(x => x.RadioOptions, [new RwCommonItemOption { Value = "A", Label = "가" }]));
        // Options are removed after the first render, so the null path is the re-render path.
        radio.Render(p => p.Add(x => x.RadioOptions, null));
        Assert.Empty(radio.FindAll("input[type=radio]"));
    }

    [Fact]
    public async Task J25_RwComboBox_InitialsFilterThenChoosingBindsAndClearEmpties()
    {
        using var ctx = new RxTestContext();
        var item = new ItemMaster();
        var events = new List<RxComboBoxEvent>();
        var cut = ctx.Render<RwComboBox>(p => p
            .Add(x => x.ItemsSource, Codes("A:사과", "B:바나나", "C:배추"))
            .Add(x => x.ValueField, "CodeValue")
            .Add(x => x.DisplayField, "CodeName")
            .Add(x => x.ItemSource, item)
            .Add(x => x.Path, "ItemType")
            .Add(x => x.ValueChanged, EventCallback.Factory.Create<RxComboBoxEvent>(this, events.Add)));

        await cut.InvokeAsync(() => cut.Find("input").FocusAsync(new()));
        // Both the input and the key-up events are dispatched, matching what a browser sends for
        // one keystroke.
        await cut.InvokeAsync(() => cut.Find("input").InputAsync(new ChangeEventArgs { Value = "ㅂ" }));
        await cut.InvokeAsync(() => cut.Find("input").KeyUpAsync(new KeyboardEventArgs { Key = "ㅂ" }));

        // 초성 ㅂ: 바나나, 배추
        Assert.Equal(["바나나", "배추"], cut.FindAll(".option-item").Select(o => o.TextContent));

        // Two presses land on the second filtered entry, 배추, whose value is "C".
        await cut.InvokeAsync(() => cut.Find("input").KeyDownAsync(new KeyboardEventArgs { Key = "ArrowDown" }));
        await cut.InvokeAsync(() => cut.Find("input").KeyDownAsync(new KeyboardEventArgs { Key = "ArrowDown" }));
        await cut.InvokeAsync(() => cut.Find("input").KeyDownAsync(new KeyboardEventArgs { Key = "Enter" }));

        Assert.Equal("C", item.ItemType);
        Assert.Equal(("C", "배추"), (events.Single().Value, events.Single().Display));
        Assert.Equal("배추", cut.Find("input").GetAttribute("value"));

        // The clear icon's parent element carries the click handler.
        await cut.InvokeAsync(() => cut.Find(".fa-circle-xmark").ParentElement.ClickAsync(new()));

        Assert.Null(item.ItemType);
        // Clearing raises ValueChanged a second time, and its argument is null rather than an
        // empty event.
        Assert.Equal(2, events.Count);
        Assert.Null(events[1]);
    }

    [Fact]
    public async Task J27_RwOptionList_ChecksItemsWithSelectAllAndReportsSelection()
    {
        using var ctx = new RxTestContext();
        var options = Codes("ALL:전체", "A:사과", "B:바나나").Select(c => new RwListOptionItem { Item = c, IsAllSelect = c.CodeValue == "ALL" }).ToList();
        var events = new List<RwOptionListEvent>();
        var cut = ctx.Render<RwOptionList>(p => p
            .Add(x => x.ItemsSource, options)
            .Add(x => x.DisplayMember, "CodeName")
            .Add(x => x.ValueMember, "CodeValue")
            .Add(x => x.OnEvent, EventCallback.Factory.Create<RwOptionListEvent>(this, events.Add)));

        await cut.InvokeAsync(() => cut.FindAll(".rw-option-list > div")[0].ClickAsync(new()));
        Assert.Equal("ALL", cut.Instance.GetSelectedValues());

        // 다른 항목을 고르면 "전체"가 풀린다
        await cut.InvokeAsync(() => cut.FindAll(".rw-option-list > div")[1].ClickAsync(new()));
        await cut.InvokeAsync(() => cut.FindAll(".rw-option-list > div")[2].ClickAsync(new()));

        // Selected values are joined with commas in list order.
        Assert.Equal("A,B", cut.Instance.GetSelectedValues());
        Assert.Equal(["A", "B"], cut.Instance.GetSelectedItems());
        Assert.Equal(2, cut.FindAll(".fa-square-check").Count);
        // One event per click on an item row: three clicks, three events.
        Assert.Equal(3, events.Count);
        Assert.Same(options[2], events[2].Item);

        // "전체"를 다시 고르면 나머지가 풀린다
        await cut.InvokeAsync(() => cut.FindAll(".rw-option-list > div")[0].ClickAsync(new()));
        Assert.Equal("ALL", cut.Instance.GetSelectedValues());
    }

    [Fact]
    public async Task J28_RwCodeEditor_ShowLoadsTheTextAndSaveWritesItBack()
    {
        using var ctx = new RxTestContext();
        // Matches any identifier ending in getValue. Saving reads the editor text through that
        // call, so this string is what gets written back.
        ctx.JSInterop.Setup<string>(i => i.Identifier.EndsWith("getValue")).SetResult("@Model.ItemName 수정");
        var field = new RxMES.Core.Model.System.EntityFieldDetail { DisplayContent = "@Model.ItemName" };
        var saved = 0;
        var cut = ctx.Render<RwCodeEditor>(p => p.Add(x => x.OnValueChanged, EventCallback.Factory.Create<string>(this, _ => saved++)));

        // The second argument names the property to read now and to write on save.
        await cut.InvokeAsync(() => cut.Instance.Show(field, "DisplayContent"));

        var setValue = ctx.JSInterop.Invocations.Last(i => i.Identifier.EndsWith("setValue"));
        Assert.Contains("@Model.ItemName", setValue.Arguments);
        Assert.DoesNotContain("d-none", cut.Find(".rw-window").ClassName);

        // Saving writes the getValue result into the named property, raises OnValueChanged once
        // and hides the window again.
        await cut.InvokeAsync(() => cut.Find("button.btn-dark").ClickAsync(new()));

        Assert.Equal("@Model.ItemName 수정", field.DisplayContent);
        Assert.Equal(1, saved);
        Assert.Contains("d-none", cut.Find(".rw-window").ClassName);

        // 빈 항목을 열면 편집기도 비워진다 (앞 항목의 글이 남지 않는다)
        await cut.InvokeAsync(() => cut.Instance.Show(new RxMES.Core.Model.System.EntityFieldDetail(), "DisplayContent"));
        // A fresh detail leaves DisplayContent unset, yet an argument equal to the empty string is
        // required, not null.
        Assert.Contains("", ctx.JSInterop.Invocations.Last(i => i.Identifier.EndsWith("setValue")).Arguments);
    }

    [Fact]
    public async Task J25_RwComboBox_F3FilterWindowSearchesTheGridAndEnterBindsTheRow()
    {
        using var ctx = new RxTestContext();
        ctx.JSInterop.Setup<bool>("rwtext_setvalue", _ => true).SetResult(true);
        var line = new ItemMaster();
        object chosen = null;
        // Binds ItemCode as the value and ItemName as the text, into the ItemCode of an empty
        // ItemMaster.
        var cut = ctx.Render<RwComboBox>(p => p
            .Add(x => x.ItemsSource, JalveTec.Common.AppCommon.AppCommon.AppMD.GetItemMaster())
            .Add(x => x.ValueField, "ItemCode")
            .Add(x => x.DisplayField, "ItemName")
            .Add(x => x.ItemSource, line)
            .Add(x => x.Path, "ItemCode")
            .Add(x => x.UseFilterWindow, true)
            .Add(x => x.FilterFieldName, "ItemMaster.Search")
            .Add(x => x.ValueChanged, EventCallback.Factory.Create<RxComboBoxEvent>(this, e => chosen = e.Value)));
        // 필터 창 그리드의 열은 필드셋 "ItemMaster.Search" 에서 온다
        cut.WaitForAssertion(() => Assert.Equal(["품번", "품명", "규격"], cut.FindAll(".rw-window .rw-column").Take(3).Select(c => c.TextContent.Trim())));

        // F3 is sent to the combo's own textbox input, not to a key inside the window.
        await cut.InvokeAsync(() => cut.Find("input.rw-textbox-input").KeyDownAsync(new KeyboardEventArgs { Key = "F3" }));
        Assert.DoesNotContain("d-none", cut.Find(".rw-window").ClassName);

        // The window's search box is found by its Path. Single fails if the window renders more
        // than one.
        var search = cut.FindComponents<RwTextBox>().Single(t => t.Instance.Path == "Search");
        await cut.InvokeAsync(() => search.Instance.UI_To_ItemValue("철판"));
        // WaitForAssertion retries until the re-render lands. Distinct lets several rows match as
        // long as all of them start with the same code.
        cut.WaitForAssertion(() => Assert.Equal(["RM-3001"], cut.FindAll(".rw-window .rw-data-row").Select(r => r.QuerySelector(".rw-cell").TextContent.Trim()).Distinct()));

        // 화살표로 행을 고르고, Enter 는 아래 목록에 올리고, 한 번 더 Enter 하면 닫고 바인딩한다
        await cut.InvokeAsync(() => search.Find("input").KeyDownAsync(new KeyboardEventArgs { Key = "ArrowDown" }));
        await cut.InvokeAsync(() => search.Find("input").KeyUpAsync(new KeyboardEventArgs { Key = "Enter" }));
        // After the first Enter, two rows are expected in the window.
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".rw-window .rw-data-row").Count));
        await cut.InvokeAsync(() => search.Find("input").KeyUpAsync(new KeyboardEventArgs { Key = "Enter" }));

        // Binding may happen after a further render, so the model is polled instead of read once.
        cut.WaitForAssertion(() => Assert.Equal("RM-3001", line.ItemCode));
        Assert.Equal("RM-3001", chosen);
        Assert.Contains("d-none", cut.Find(".rw-window").ClassName);
        // After binding, the input shows the DisplayField (ItemName) of the chosen row.
        Assert.Equal("철판 2T", cut.Find("input.rw-textbox-input").GetAttribute("value"));
    }
}
