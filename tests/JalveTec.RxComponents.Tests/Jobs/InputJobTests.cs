/*
 * Drives each input component through a bUnit render context and checks that user input or a
 * simulated script callback writes the new value into the record named by ItemSource and Path and
 * raises the change callback. Each test builds its own RxTestContext and renders components. It
 * then acts either through DOM events such as ClickAsync, ChangeAsync, InputAsync and
 * MouseDownAsync, or by calling the component's JS_ and public methods inside InvokeAsync so they
 * run on the renderer's dispatcher. Script interop is checked through ctx.JsCalls, whose entries
 * are read here as the argument lists of calls to the named function. Many tests also pass a
 * throwing OnChagned handler to see where the exception surfaces.
 */
using System.Collections;
using System.Reflection;
using Bunit;
using JalveTec.Common.AppCommon;
using JalveTec.RsComponent;
using JalveTec.RxComponents.Component;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using RxMES.Core.Model.BS;
using RxMES.Core.Model.MM;
using RxMES.Core.Model.PM;
using RxMES.Core.Model.SD;
using Xunit;

namespace JalveTec.RxComponents.Tests.Jobs;

/// <summary>
/// One Fact per component; tests share no state, since each creates and disposes its own context.
/// </summary>
public class InputJobTests
{
    /// <summary>
    /// Clicking an RsButton with ShowIndicator set runs OnClick once and brackets it with exactly
    /// one indicatorOn and one indicatorOff script call, each receiving the button's ID as first
    /// argument.
    /// </summary>
    [Fact]
    public async Task J01_RsButton_ClickRunsOnClickWithTheWorkingIndicator()
    {
        using var ctx = new RxTestContext();
        var clicked = 0;
        var button = ctx.Render<RsButton>(p => p
            .Add(x => x.ID, "btn1")
            .Add(x => x.ShowIndicator, true)
            .Add(x => x.OnClick, EventCallback.Factory.Create(this, () => clicked++))
            .AddChildContent("저장"));

        // ClickAsync dispatches the click through the renderer and awaits the handler, so the
        // counter and recorded calls are settled by the next line.
        await button.Find("button").ClickAsync(new());

        Assert.Equal(1, clicked);
        // Assert.Single fails if the indicator was switched on more than once for one click.
        Assert.Equal("btn1", Assert.Single(ctx.JsCalls("RsButton.indicatorOn"))[0]);
        Assert.Equal("btn1", Assert.Single(ctx.JsCalls("RsButton.indicatorOff"))[0]);
    }

    /// <summary>
    /// The toggle starts unselected, flips its displayed content on each click and passes the new
    /// selected state to OnClick, giving true then false over two clicks.
    /// </summary>
    [Fact]
    public async Task J02_RsToggleButton_ClickSwitchesContentAndRaisesOnClick()
    {
        using var ctx = new RxTestContext();
        var states = new List<bool>();
        var cut = ctx.Render<RsToggleButton>(p => p
            .Add(x => x.OnClick, EventCallback.Factory.Create<bool>(this, states.Add))
            .Add(x => x.SelectedChildContent, "켜짐")
            .Add(x => x.UnSelectedChildContent, "꺼짐"));
        // With IsSelected left at its default, the unselected content is shown.
        Assert.Equal("꺼짐", cut.Find("button").TextContent);

        await cut.Find("button").ClickAsync(new());
        Assert.Equal("켜짐", cut.Find("button").TextContent);
        // 부모가 전에 준 값 그대로 다시 그려도 누른 상태가 남는다
        cut.Render(p => p.Add(x => x.IsSelected, false));
        Assert.Equal("켜짐", cut.Find("button").TextContent);
        await cut.Find("button").ClickAsync(new());

        Assert.Equal("꺼짐", cut.Find("button").TextContent);
        // The list receives one bool per click, in click order.
        Assert.Equal([true, false], states);
    }

    /// <summary>
    /// RsCheckBox and RsSwitch both write the ticked state into the bool property named by Path and
    /// report it through RsCheckBoxArgs.IsChecked.
    /// </summary>
    [Fact]
    public async Task J03_RsCheckBox_RsSwitch_TickingBindsTheBool()
    {
        using var ctx = new RxTestContext();
        // One record serves both controls; each writes only its own Path, so IsRemove and IsUse
        // are checked independently.
        var item = new ItemMaster();
        var checkArgs = new List<bool>();
        var box = ctx.Render<RsCheckBox>(p => p.Add(x => x.ItemSource, item).Add(x => x.Path, "IsRemove")
            .Add(x => x.OnChagned, EventCallback.Factory.Create<RsCheckBoxArgs>(this, a => checkArgs.Add(a.IsChecked))));
        var sw = ctx.Render<RsSwitch>(p => p.Add(x => x.ItemSource, item).Add(x => x.Path, "IsUse")
            .Add(x => x.OnChagned, EventCallback.Factory.Create<RsCheckBoxArgs>(this, a => checkArgs.Add(a.IsChecked))));

        // The change event supplies the checked state as a bool in ChangeEventArgs.Value.
        await box.Find("input").ChangeAsync(new ChangeEventArgs { Value = true });
        await sw.Find("input").ChangeAsync(new ChangeEventArgs { Value = false });

        Assert.True(item.IsRemove);
        Assert.False(item.IsUse);
        // Arguments arrive in event order: the box first, then the switch.
        Assert.Equal([true, false], checkArgs);
    }

    /// <summary>
    /// Covers RsTextbox in three parts: the element each RsTextBoxTypes value renders, binding and
    /// key events driven through the JS_ entry points, and the time picker's conversion between a
    /// DateTime property and a time string.
    /// </summary>
    [Fact]
    public async Task J04_RsTextbox_EachKindShowsItsInputTypingBindsAndEventsArrive()
    {
        using var ctx = new RxTestContext();
        // Maps every type to a selector that must match exactly one element; TimePicker needs a
        // time input with step 60 and LongTimePicker one with step 1, which in HTML means minute
        // versus second precision.
        var shown = new Dictionary<RsTextBoxTypes, string>
        {
            [RsTextBoxTypes.Textbox] = "input[type=text]", [RsTextBoxTypes.Password] = "input[type=password]",
            [RsTextBoxTypes.TextArea] = "textarea", [RsTextBoxTypes.Numeric] = "input[type=number]",
            [RsTextBoxTypes.Html] = "textarea.RxTextBoxHtml", [RsTextBoxTypes.TelerikTextBox] = "input",
            [RsTextBoxTypes.Masked] = "input[placeholder='__:__']", [RsTextBoxTypes.TimePicker] = "input[type=time][step='60']",
            [RsTextBoxTypes.LongTimePicker] = "input[type=time][step='1']",
        };
        // FindAll is scoped to the component just rendered, so earlier renders in the loop add no
        // matches.
        foreach (var (type, selector) in shown)
            Assert.Single(ctx.Render<RsTextbox>(p => p.Add(x => x.Type, type)).FindAll(selector));

        var item = new ItemMaster { ItemName = "볼트" };
        var changed = new List<string>();
        var keys = new List<string>();
        var cut = ctx.Render<RsTextbox>(p => p
            .Add(x => x.ID, "txt1").Add(x => x.ItemSource, item).Add(x => x.Path, "ItemName")
            .Add(x => x.OnChagned, EventCallback.Factory.Create<RsTextBoxArgs>(this, a => changed.Add(a.Text)))
            .Add(x => x.OnKeydown, EventCallback.Factory.Create<RsTextBoxArgs>(this, a => keys.Add(a.Text)))
            .Add(x => x.OnKeyup, EventCallback.Factory.Create<RsTextBoxArgs>(this, a => keys.Add(a.Code.ToString()))));
        // Last() takes the most recent init call, the one belonging to the component just
        // rendered.
        var init = ctx.JsCalls("RsTextbox.init").Last();
        Assert.Equal(["txt1", "Textbox"], init.Take(2));
        // Index 2 is not compared; index 3 must name the callback the script uses for changes.
        Assert.Equal("Change_Value", init[3]);
        Assert.Equal("볼트", cut.Find("input").GetAttribute("value"));

        // JS_ methods are the entry points the script calls, so invoking them on the dispatcher
        // simulates typing and keystrokes without a browser.
        await cut.InvokeAsync(() => cut.Instance.JS_Change_Value("너트"));
        await cut.InvokeAsync(() => cut.Instance.JS_KeyDown("Enter"));
        // KeyUp takes a numeric key code, reported as RsTextBoxArgs.Code, while KeyDown takes the
        // key name, reported as Text.
        await cut.InvokeAsync(() => cut.Instance.JS_KeyUp(13));

        // The key events do not overwrite ItemName or Value; only the change does.
        Assert.Equal("너트", item.ItemName);
        Assert.Equal("너트", cut.Instance.Value);
        Assert.Equal(["Enter", "13"], keys);
        await cut.InvokeAsync(() => cut.Instance.OnCancel());
        // OnCancel reports the text esc, and WaitForAssertion re-checks until the list matches in
        // case that notification lands after InvokeAsync returns.
        cut.WaitForAssertion(() => Assert.Equal(["너트", "esc"], changed));

        // Worked example: FrDate 09:15:00 on 1 March 2024 is shown as 09:15; entering 14:05
        // replaces only the time of day, keeping the date, so FrDate becomes 14:05:00 on 1 March.
        var todo = new ProjectTodo { FrDate = new DateTime(2024, 3, 1, 9, 15, 0) };
        var time = ctx.Render<RsTextbox>(p => p.Add(x => x.Type, RsTextBoxTypes.TimePicker).Add(x => x.ItemSource, todo).Add(x => x.Path, "FrDate"));
        time.WaitForAssertion(() => Assert.Equal("09:15", time.Find("input[type=time]").GetAttribute("value")));
        await time.Find("input[type=time]").ChangeAsync(new ChangeEventArgs { Value = "14:05" });
        time.WaitForAssertion(() => Assert.Equal(new DateTime(2024, 3, 1, 14, 5, 0), todo.FrDate));

        // 바인딩 없는 상자도 Value를 읽을 수 있고, OnChagned의 예외는 변경을 부른 쪽으로 돌아간다
        var plain = ctx.Render<RsTextbox>(p => p.Add(x => x.OnChagned, EventCallback.Factory.Create<RsTextBoxArgs>(this, _ => throw new InvalidOperationException("저장 실패"))));
        await Assert.ThrowsAsync<InvalidOperationException>(() => plain.InvokeAsync(() => plain.Instance.JS_Change_Value("검색어")));
        // Value still holds the new text after the handler threw, so the assignment is not undone
        // by the failure.
        Assert.Equal("검색어", plain.Instance.Value);
    }

    /// <summary>
    /// RxTextbox binds like RsTextbox; in addition OnEsc writes the literal ESC into the bound
    /// property as well as reporting it.
    /// </summary>
    [Fact]
    public async Task J05_RxTextbox_TypingBindsEscSendsEscAndValueCanBeRead()
    {
        using var ctx = new RxTestContext();
        var item = new ItemMaster { ItemSpec = "M6" };
        var changed = new List<string>();
        var cut = ctx.Render<RxTextbox>(p => p
            .Add(x => x.ID, "rx1").Add(x => x.ItemSource, item).Add(x => x.Path, "ItemSpec")
            .Add(x => x.OnChagned, EventCallback.Factory.Create<RsTextBoxArgs>(this, a => changed.Add(a.Text))));
        // Both the rendered attribute and Value reflect the bound ItemSpec straight after the
        // first render, before any input.
        Assert.Equal("M6", cut.Find("input").GetAttribute("value"));
        Assert.Equal("M6", cut.Instance.Value);

        await cut.InvokeAsync(() => cut.Instance.JS_Change_Value("M8x25"));
        Assert.Equal("M8x25", item.ItemSpec);
        await cut.InvokeAsync(() => cut.Instance.OnEsc());

        // ESC overwrites the typed M8x25, and the handler saw both texts in order.
        Assert.Equal("ESC", item.ItemSpec);
        Assert.Equal(["M8x25", "ESC"], changed);
        // Single() holds because this is the only component rendered so far in this test.
        Assert.Equal(["rx1", "Textbox"], ctx.JsCalls("RsTextbox.init").Single().Take(2));

        // LongTimePicker keeps seconds: 09:15:30 is shown with seconds, and 14:05:09 sets the time
        // of day while keeping 1 March 2024.
        var todo = new ProjectTodo { ToDate = new DateTime(2024, 3, 1, 9, 15, 30) };
        var time = ctx.Render<RxTextbox>(p => p.Add(x => x.Type, RsTextBoxTypes.LongTimePicker).Add(x => x.ItemSource, todo).Add(x => x.Path, "ToDate"));
        time.WaitForAssertion(() => Assert.Equal("09:15:30", time.Find("input[type=time]").GetAttribute("value")));
        await time.Find("input[type=time]").ChangeAsync(new ChangeEventArgs { Value = "14:05:09" });
        time.WaitForAssertion(() => Assert.Equal(new DateTime(2024, 3, 1, 14, 5, 9), todo.ToDate));

        // A box without ItemSource or Path still stores typed text in Value even when OnChagned
        // throws.
        var plain = ctx.Render<RxTextbox>(p => p.Add(x => x.OnChagned, EventCallback.Factory.Create<RsTextBoxArgs>(this, _ => throw new InvalidOperationException("저장 실패"))));
        await Assert.ThrowsAsync<InvalidOperationException>(() => plain.InvokeAsync(() => plain.Instance.JS_Change_Value("검색어")));
        Assert.Equal("검색어", plain.Instance.Value);
    }

    /// <summary>
    /// RsNumeric&lt;decimal&gt; parses the input into ItemSePrice and limits it by Max: 1500 is
    /// stored as is, while 2500 is stored as 2000.
    /// </summary>
    [Fact]
    public async Task J06_RsNumeric_EditingTheNumberBindsIt()
    {
        using var ctx = new RxTestContext();
        var item = new ItemMaster { ItemSePrice = 120 };
        RsNumericArgs args = null;
        var cut = ctx.Render<RsNumeric<decimal>>(p => p
            .Add(x => x.ItemSource, item).Add(x => x.Path, "ItemSePrice").Add(x => x.Value, item.ItemSePrice).Add(x => x.Max, 2000m)
            .Add(x => x.OnChagned, EventCallback.Factory.Create<RsNumericArgs>(this, a => args = a)));
        // In this configuration the wrapping span carries the form-control-solid class.
        Assert.Contains("form-control-solid", cut.Find("span").ClassList);

        // The change value is a string, as a browser would send it, and the component must parse
        // it to decimal.
        await cut.Find("input").ChangeAsync(new ChangeEventArgs { Value = "1500" });

        Assert.Equal(1500m, item.ItemSePrice);
        Assert.Equal(1500m, args.Value);
        // Args.ItemSource is the same record instance, so a handler can read other fields of the
        // edited row.
        Assert.Same(item, args.ItemSource);
        await cut.Find("input").ChangeAsync(new ChangeEventArgs { Value = "2500" });
        // 2500 exceeds Max 2000, so the stored price becomes 2000 rather than keeping the earlier
        // 1500.
        Assert.Equal(2000m, item.ItemSePrice);
    }

    /// <summary>
    /// RsSelect shows the TextField of the current Value, writes the picked item's ValueField into
    /// Path, and supports Refresh and Clear of its list.
    /// </summary>
    [Fact]
    public async Task J07_RsSelect_ChoosingBindsValueFieldRefreshAndClearWork()
    {
        using var ctx = new RxTestContext();
        var item = new ItemMaster { ItemUnit = "EA" };
        RsSelectArgs args = null;
        // Items come from the UNIT code group: TextField supplies the displayed name and
        // ValueField the stored code.
        var cut = ctx.Render<RsSelect<GroupCodeItem>>(p => p
            .Add(x => x.ItemsSource, AppCommon.GetCodeItems("UNIT")).Add(x => x.TextField, "CodeName").Add(x => x.ValueField, "CodeValue")
            .Add(x => x.ItemSource, item).Add(x => x.Path, "ItemUnit").Add(x => x.Value, "EA")
            .Add(x => x.OnChagned, EventCallback.Factory.Create<RsSelectArgs>(this, a => args = a)));
        // The input shows the name of the item whose CodeValue is EA, not the code itself.
        Assert.Equal("개", cut.Find("input").GetAttribute("value"));

        // Clicking the input opens the list; an item is chosen on mousedown, not on click.
        await cut.Find("input").ClickAsync(new());
        await cut.FindAll("li").Single(li => li.TextContent == "킬로그램").MouseDownAsync(new());

        Assert.Equal("KG", item.ItemUnit);
        Assert.Equal("KG", args.Value);
        // RsSelectArgs.Context is the bound record itself.
        Assert.Same(item, args.Context);
        Assert.Equal("킬로그램", cut.Find("input").GetAttribute("value"));

        await cut.Find("input").ClickAsync(new());
        await cut.InvokeAsync(cut.Instance.Refresh);
        // The list is opened first, and after Refresh no list items are rendered.
        Assert.Empty(cut.FindAll("li"));
        // After Clear, reopening shows a single No data entry, so Clear empties the items and not
        // only the selection.
        await cut.Instance.Clear();
        await cut.Find("input").ClickAsync(new());
        Assert.Equal("No data", cut.Find("li").TextContent);
    }

    /// <summary>
    /// Here the OnChagned exception does not come back through MouseDownAsync; it is reported to
    /// the renderer's dispatcher, and the test waits there for it.
    /// </summary>
    [Fact]
    public async Task J07_RsSelect_AnErrorInTheChangeReachesTheCallerAsItIs()
    {
        using var ctx = new RxTestContext();
        var cut = ctx.Render<RsSelect<GroupCodeItem>>(p => p
            .Add(x => x.ItemsSource, AppCommon.GetCodeItems("UNIT")).Add(x => x.TextField, "CodeName").Add(x => x.ValueField, "CodeValue")
            .Add(x => x.OnChagned, EventCallback.Factory.Create<RsSelectArgs>(this, _ => throw new InvalidOperationException("저장 실패"))));

        // async void 의 예외는 디스패처로 가고, 회로(circuit)는 그것을 받아 기록한다
        var error = new TaskCompletionSource<object>();
        // Dispatcher.UnhandledException is non-public, so reflection fetches its add accessor and
        // subscribes a handler; TrySetResult keeps only the first exception if more arrive.
        typeof(Dispatcher).GetEvent("UnhandledException", BindingFlags.NonPublic | BindingFlags.Instance).GetAddMethod(true)
            .Invoke(ctx.Renderer.Dispatcher, [new UnhandledExceptionEventHandler((_, e) => error.TrySetResult(e.ExceptionObject))]);

        // The handler must be attached before the click, or the exception could be raised with no
        // subscriber.
        await cut.Find("input").ClickAsync(new());
        await cut.FindAll("li")[0].MouseDownAsync(new());

        // WaitAsync throws a TimeoutException after five seconds if nothing is reported, turning a
        // silently lost exception into a test failure.
        var thrown = await error.Task.WaitAsync(TimeSpan.FromSeconds(5));
        // IsType requires exactly InvalidOperationException, unwrapped, carrying the handler's
        // message.
        Assert.Equal("저장 실패", Assert.IsType<InvalidOperationException>(thrown).Message);
    }

    /// <summary>
    /// RsSelect2 renders option elements, hands the list to a script and takes choices back through
    /// JS_Change_Value; Clear, Reload and disposal are checked against the recorded script calls.
    /// </summary>
    [Fact]
    public async Task J08_RsSelect2_ScriptChoiceBindsRefreshClearReload()
    {
        using var ctx = new RxTestContext();
        var item = new ItemMaster { ItemUnit = "EA" };
        var texts = new List<string>();
        var cut = ctx.Render<RsSelect2<GroupCodeItem>>(p => p
            .Add(x => x.ID, "sel2").Add(x => x.ItemsSource, AppCommon.GetCodeItems("UNIT")).Add(x => x.TextField, "CodeName")
            .Add(x => x.ValueField, "CodeValue").Add(x => x.ItemSource, item).Add(x => x.Path, "ItemUnit")
            .Add(x => x.OnChagned, EventCallback.Factory.Create<RsSelect2Args>(this, a => texts.Add(a.Text))));
        // Option values in source order: an empty option first, then EA, KG and BOX.
        Assert.Equal(["", "EA", "KG", "BOX"], cut.FindAll("option").Select(o => o.GetAttribute("value")));

        // 첫 렌더 0.5초 뒤 스크립트를 붙이고 기록의 값을 보낸다
        await RxTestContext.Until(() => ctx.JsCalls("RsSelect2.refresh").Count > 0);
        // refresh receives the ID and the record's current value EA, so the script's selection
        // starts in step with the bound property.
        Assert.Equal(["sel2", "EA"], Assert.Single(ctx.JsCalls("RsSelect2.refresh")));
        // Index 2 is skipped because it holds the object reference given to the script, which is
        // read back further down.
        Assert.Equal(["sel2", RsTextBoxTypes.Textbox, "Change_Value"], ctx.JsCalls("RsSelect2.init").Single().Where((_, i) => i != 2));
        await cut.InvokeAsync(() => cut.Instance.JS_Change_Value("BOX"));
        Assert.Equal("BOX", item.ItemUnit);
        // The chosen value is also marked selected among the rendered options.
        Assert.Equal("BOX", cut.Find("option[selected]").GetAttribute("value"));

        // Clear sets the bound property to null and sends the ID to the script's clear.
        await cut.InvokeAsync(cut.Instance.Clear);
        Assert.Null(item.ItemUnit);
        Assert.Equal(["sel2"], ctx.JsCalls("RsSelect2.clear").Single());
        await cut.InvokeAsync(cut.Instance.Reload);
        // Reload calls init a second time.
        Assert.Equal(2, ctx.JsCalls("RsSelect2.init").Count);
        // One text per change: BOX from the script choice, then null from Clear; Reload adds none.
        Assert.Equal(["BOX", null], texts);

        // int 값도 고른 값으로 쓰이고, OnChagned의 예외는 스크립트의 호출로 돌아가며, 치운 컴포넌트는 참조를 놓는다
        var items = AppCommon.AppMD.GetItemMaster();
        // The row is a dictionary keyed by Path; the later equality with an ItemID only holds if
        // the script's string is converted to the ValueField's type.
        var row = new Dictionary<string, object> { ["ItemID"] = items[0].ItemID };
        var ids = ctx.Render<RsSelect2<ItemMaster>>(p => p
            .Add(x => x.ItemsSource, items).Add(x => x.TextField, "ItemName").Add(x => x.ValueField, "ItemID").Add(x => x.ItemSource, row).Add(x => x.Path, "ItemID")
            .Add(x => x.OnChagned, EventCallback.Factory.Create<RsSelect2Args>(this, _ => throw new InvalidOperationException("저장 실패"))));
        // Waits for the second refresh, the one from this component, before simulating the script.
        await RxTestContext.Until(() => ctx.JsCalls("RsSelect2.refresh").Count > 1);
        // The handler's exception reaches the caller, yet the row already holds the new ID.
        await Assert.ThrowsAsync<InvalidOperationException>(() => ids.InvokeAsync(() => ids.Instance.JS_Change_Value(items[1].ItemID.ToString())));
        Assert.Equal(items[1].ItemID, row["ItemID"]);
        var reference = (DotNetObjectReference<RsSelect2<ItemMaster>>)ctx.JsCalls("RsSelect2.init").Last()[2];
        await ctx.DisposeComponentsAsync();
        // A disposed DotNetObjectReference throws ObjectDisposedException from Value, which shows
        // disposing the components also disposed the reference handed to the script.
        Assert.Throws<ObjectDisposedException>(() => reference.Value);
    }

    /// <summary>
    /// RsMultiSelect adds each picked item's ValueField to a List&lt;object&gt; stored under Path
    /// in the row, creating that entry on the first pick, and raises OnChagned once per pick.
    /// </summary>
    [Fact]
    public async Task J09_RsMultiSelect_ChoosingSeveralBindsTheList()
    {
        using var ctx = new RxTestContext();
        var row = new Dictionary<string, object>();
        var changes = 0;
        // The parameterless callback overload only counts changes.
        var cut = ctx.Render<RsMultiSelect<GroupCodeItem>>(p => p
            .Add(x => x.ItemsSource, AppCommon.GetCodeItems("UNIT")).Add(x => x.TextField, "CodeName").Add(x => x.ValueField, "CodeValue")
            .Add(x => x.Enabled, true).Add(x => x.ItemSource, row).Add(x => x.Path, "Units")
            .Add(x => x.OnChagned, EventCallback.Factory.Create<RsTextBoxArgs>(this, () => changes++)));

        foreach (var name in new[] { "개", "박스" })
        {
            // Focusing the input opens the list before each pick; the pick happens on mousedown.
            await cut.Find("input").FocusAsync(new());
            await cut.FindAll("li").Single(li => li.TextContent == name).MouseDownAsync(new());
        }

        // Order follows the picks: EA, then BOX.
        Assert.Equal(["EA", "BOX"], (List<object>)row["Units"]);
        Assert.Equal(2, changes);
    }

    /// <summary>
    /// RsComboBoxIM filters ItemsSource on each input event by item code or by name, and writes the
    /// chosen item's ValueField into the row.
    /// </summary>
    [Fact]
    public async Task J10_RsComboBoxIM_TypingFiltersByCodeOrNameChoosingBinds()
    {
        using var ctx = new RxTestContext();
        var todo = new Dictionary<string, object>();
        RsSelectArgs args = null;
        var cut = ctx.Render<RsComboBoxIM>(p => p
            .Add(x => x.ItemsSource, AppCommon.AppMD.GetItemMaster()).Add(x => x.TextField, "ItemName").Add(x => x.ValueField, "ItemCode")
            .Add(x => x.ItemSource, todo).Add(x => x.Path, "ItemCode")
            .Add(x => x.OnChagned, EventCallback.Factory.Create<RsSelectArgs>(this, a => args = a)));

        // The lower-case rm- matches the two items whose codes start with RM-, so code matching
        // ignores case; the next query matches by name.
        await cut.Find("input").InputAsync(new ChangeEventArgs { Value = "rm-" });
        Assert.Equal(["철판 2T", "포장 박스"], cut.FindAll("li").Select(li => li.TextContent));
        await cut.Find("input").InputAsync(new ChangeEventArgs { Value = "볼트" });
        Assert.Equal(["볼트 M6", "볼트 M8"], cut.FindAll("li").Select(li => li.TextContent));
        // Index 1 picks the second match, whose ItemCode is FG-1002.
        await cut.FindAll("li")[1].MouseDownAsync(new());

        Assert.Equal("FG-1002", todo["ItemCode"]);
        Assert.Equal("FG-1002", args.Value);
        Assert.Equal("볼트 M8", cut.Find("input").GetAttribute("value"));
        await cut.InvokeAsync(cut.Instance.Clear);
        await cut.Find("input").InputAsync(new ChangeEventArgs { Value = "볼트" });
        // After Clear, the same query that matched two items finds nothing, so Clear empties the
        // source.
        Assert.Equal("No data", cut.Find("li").TextContent);

        // 숫자 ValueField(ItemID)로 고른 값도 쓰이고, OnChagned의 예외는 고른 쪽으로 돌아간다
        var ids = ctx.Render<RsComboBoxIM>(p => p
            .Add(x => x.ItemsSource, AppCommon.AppMD.GetItemMaster()).Add(x => x.TextField, "ItemName").Add(x => x.ValueField, "ItemID")
            .Add(x => x.ItemSource, todo).Add(x => x.Path, "ItemID")
            .Add(x => x.OnChagned, EventCallback.Factory.Create<RsSelectArgs>(this, _ => throw new InvalidOperationException("저장 실패"))));
        // Typing the full name leaves a single match for Find("li") to pick.
        await ids.Find("input").InputAsync(new ChangeEventArgs { Value = "볼트 M8" });
        // The exception comes back through MouseDownAsync, while the next assertion shows the
        // ItemID was stored before the handler failed.
        await Assert.ThrowsAsync<InvalidOperationException>(() => ids.Find("li").MouseDownAsync(new()));
        Assert.Equal(AppCommon.AppMD.GetItemMaster().Single(i => i.ItemCode == "FG-1002").ItemID, todo["ItemID"]);
    }

    /// <summary>
    /// Checks four autocomplete components, each searching a different field, through one local
    /// helper that renders a component by type, types a word, records the suggestions, picks the
    /// first and checks that the stored value equals the text sent to OnChagned.
    /// </summary>
    [Fact]
    public async Task J11_AutoCompletes_TypingSuggestsOnTheirFieldChoosingBinds()
    {
        using var ctx = new RxTestContext();
        var items = AppCommon.AppMD.GetItemMaster();
        var row = new Dictionary<string, object>();
        // Parameters are added by name through a render builder, so one helper serves every
        // component type; T only needs to be a component.
        async Task<List<string>> TypeAndPick<T>(string path, string word, object source) where T : IComponent
        {
            string text = null;
            var cut = ctx.Render(b =>
            {
                b.OpenComponent<T>(0);
                b.AddComponentParameter(1, "ItemsSource", source);
                b.AddComponentParameter(2, "ItemSource", row);
                b.AddComponentParameter(3, "Path", path);
                b.AddComponentParameter(4, "OnChagned", EventCallback.Factory.Create<RsTextBoxArgs>(this, a => text = a.Text));
                b.CloseComponent();
            });
            await cut.Find("input").InputAsync(new ChangeEventArgs { Value = word });
            // Suggestions span lines, so newlines are replaced with spaces to compare each as one
            // string, e.g. the bracketed code followed by the name.
            var shown = cut.FindAll("li").Select(li => li.TextContent.Replace("\n", " ")).ToList();
            await cut.FindAll("li")[0].MouseDownAsync(new());
            Assert.Equal(row[path], text);
            return shown;
        }

        // The code box stores the item code: the first suggestion for rm- stores RM-3001.
        Assert.Equal(["[RM-3001] 철판 2T", "[RM-3002] 포장 박스"], await TypeAndPick<RsItemMasterAutoComplete>("Code", "rm-", items));
        Assert.Equal("RM-3001", row["Code"]);
        // bolt matches Bolt M6 and Bolt M8, so this search ignores case, and the stored value is
        // the English name.
        Assert.Equal(["[M6x20] 볼트 M6 Bolt M6", "[M8x25] 볼트 M8 Bolt M8"], await TypeAndPick<RsItemMasterEngNameAutoComplete>("Eng", "bolt", items));
        Assert.Equal("Bolt M6", row["Eng"]);
        // Only M8x25 contains x25, so the spec box lists one item and stores that spec.
        Assert.Single(await TypeAndPick<RsItemMasterSpecAutoComplete>("Spec", "x25", items));
        Assert.Equal("M8x25", row["Spec"]);
        // The equipment box searches a plain Equipment list and matches only the second name.
        Assert.Equal(["2호 프레스"], await TypeAndPick<RsEquipmentAutoComplete>("Equip", "프레스",
            new List<Equipment> { new() { EquipName = "1호 절단기" }, new() { EquipName = "2호 프레스" } }));
        Assert.Equal("2호 프레스", row["Equip"]);

        // 같은 낱말을 다시 읽어도 지금의 목록으로 답하고, OnChagned의 예외는 고른 쪽으로 돌아가며, Clear 뒤에는 찾는 것이 없다
        var bolts = items.Where(i => i.ItemName.StartsWith("볼트")).ToList();
        // Each tuple gives the component type, the list passed as ItemsSource, one item appended
        // to that same list instance between the two searches, and the query word.
        foreach (var (type, list, more, word) in new (Type, IList, object, string)[]
        {
            (typeof(RsItemMasterAutoComplete), bolts.Take(1).ToList(), bolts[1], "M"), (typeof(RsItemMasterEngNameAutoComplete), bolts.Take(1).ToList(), bolts[1], "M"),
            (typeof(RsItemMasterSpecAutoComplete), bolts.Take(1).ToList(), bolts[1], "M"),
            (typeof(RsEquipmentAutoComplete), new List<Equipment> { new() { EquipName = "2호 프레스" } }, new Equipment { EquipName = "3호 프레스" }, "프레스"),
        })
        {
            object box = null;
            var cut = ctx.Render(b =>
            {
                b.OpenComponent(0, type);
                b.AddComponentParameter(1, "ItemsSource", list);
                b.AddComponentParameter(2, "OnChagned", EventCallback.Factory.Create<RsTextBoxArgs>(this, _ => throw new InvalidOperationException("저장 실패")));
                // The reference capture yields the component instance, needed to call Clear by
                // reflection because the type is only known at run time.
                b.AddComponentReferenceCapture(3, r => box = r);
                b.CloseComponent();
            });
            await cut.Find("input").InputAsync(new ChangeEventArgs { Value = word });
            list.Add(more);
            await cut.Find("input").InputAsync(new ChangeEventArgs { Value = word });
            // Two suggestions: the starting item plus the one appended after the first search.
            Assert.Equal(2, cut.FindAll("li").Count);
            await Assert.ThrowsAsync<InvalidOperationException>(() => cut.FindAll("li")[0].MouseDownAsync(new()));
            // Clear returns a Task, which InvokeAsync awaits on the dispatcher.
            await cut.InvokeAsync(() => (Task)type.GetMethod("Clear").Invoke(box, null));
            // Appending 8 changes the query so a fresh search runs; the expected answer is the
            // component's not-found message.
            await cut.Find("input").InputAsync(new ChangeEventArgs { Value = word + "8" });
            Assert.Equal("데이터를 찾을 수 없습니다.", cut.Find("li").TextContent);
        }
    }

    /// <summary>
    /// RsDatePicker in Range mode sends its settings to the script at init and writes a picked
    /// range into the FrPath and ToPath properties of the record.
    /// </summary>
    [Fact]
    public async Task J12_RsDatePicker_PickedRangeBindsFrPathAndToPath()
    {
        using var ctx = new RxTestContext();
        var todo = new ProjectTodo();
        RsDatePickerArgs args = null;
        var cut = ctx.Render<RsDatePicker>(p => p
            .Add(x => x.ID, "dp1").Add(x => x.Type, RsDatePickerTypes.Range).Add(x => x.IsDisableSunday, true).Add(x => x.IsDisableSaturday, true)
            .Add(x => x.FrDateTime, new DateTime(2024, 3, 1)).Add(x => x.ToDateTime, new DateTime(2024, 3, 5))
            .Add(x => x.ItemSource, todo).Add(x => x.FrPath, "FrDate").Add(x => x.ToPath, "ToDate")
            .Add(x => x.OnChagned, EventCallback.Factory.Create<RsDatePickerArgs>(this, a => args = a)));
        // Init arguments: ID and type, then from index 3 the callback name, the disabled weekdays,
        // the starting range and a trailing null; index 2 is not compared.
        var init = ctx.JsCalls("RsDatePicker.init").Single();
        Assert.Equal(["dp1", RsDatePickerTypes.Range], init.Take(2));
        // Disabling Sunday and Saturday yields {0, 6}, matching the DayOfWeek values Sunday = 0
        // and Saturday = 6.
        Assert.Equal(["Change_Value", new[] { 0, 6 }, new DateTime(2024, 3, 1), new DateTime(2024, 3, 5), null], init.Skip(3));

        // 스크립트는 고른 날짜를 ISO(UTC) 문자열로 보낸다
        var fr = new DateTime(2024, 4, 8, 0, 0, 0, DateTimeKind.Local);
        // Worked example: local midnight on 8 April 2024 and four days later go in as UTC, and the
        // stored values must equal the local fr and fr plus four days.
        await cut.InvokeAsync(() => cut.Instance.JS_Change_Value(fr.ToUniversalTime(), fr.AddDays(4).ToUniversalTime()));

        Assert.Equal((fr, fr.AddDays(4)), (todo.FrDate, todo.ToDate));
        Assert.Equal((fr, fr.AddDays(4)), (args.FrDate.Value, args.ToDate.Value));
        // update receives the new range at indices 3 and 4, keeping the script's display in step
        // with the bound values.
        Assert.Equal([fr, fr.AddDays(4)], ctx.JsCalls("RsDatePicker.update").Last().Skip(3).Take(2));
        // ReInit and Refresh resend the current range: the latest init holds the start at index 5
        // and the latest update holds the end at index 4.
        await cut.InvokeAsync(cut.Instance.ReInit);
        await cut.InvokeAsync(cut.Instance.Refresh);
        Assert.Equal(fr, ctx.JsCalls("RsDatePicker.init").Last()[5]);
        Assert.Equal(fr.AddDays(4), ctx.JsCalls("RsDatePicker.update").Last()[4]);

        // 받는 쪽의 실패는 회로를 끊지 않고 스크립트의 호출로 돌아간다
        var failing = ctx.Render<RsDatePicker>(p => p.Add(x => x.OnChagned, EventCallback.Factory.Create<RsDatePickerArgs>(this, _ => throw new InvalidOperationException())));
        // Rendered without ItemSource or paths, the picker still invokes OnChagned, whose
        // exception surfaces from JS_Change_Value.
        await Assert.ThrowsAsync<InvalidOperationException>(() => failing.InvokeAsync(() => failing.Instance.JS_Change_Value(fr, fr)));
    }

    /// <summary>
    /// RsTag holds tags as one comma-separated string: the starting Tags value is shown in the
    /// input, and the script's string is written back unchanged and reported through OnChagned.
    /// </summary>
    [Fact]
    public async Task J13_RsTag_EnteredTagsBindTheTagString()
    {
        using var ctx = new RxTestContext();
        var todo = new ProjectTodo { Tags = "긴급" };
        string text = null;
        var cut = ctx.Render<RsTag>(p => p.Add(x => x.ID, "tag1").Add(x => x.ItemSource, todo).Add(x => x.Path, "Tags")
            .Add(x => x.OnChagned, EventCallback.Factory.Create<RsTextBoxArgs>(this, a => text = a.Text)));
        // Only the ID is checked among the init arguments.
        Assert.Equal("tag1", ctx.JsCalls("RsTag.init").Single()[0]);
        Assert.Equal("긴급", cut.Find("input").GetAttribute("value"));

        await cut.InvokeAsync(() => cut.Instance.JS_Change_Value("긴급,검토"));

        Assert.Equal("긴급,검토", todo.Tags);
        Assert.Equal("긴급,검토", text);

        // 받는 쪽의 실패는 회로를 끊지 않고 스크립트의 호출로 돌아간다
        var failing = ctx.Render<RsTag>(p => p.Add(x => x.ItemSource, todo).Add(x => x.Path, "Tags")
            .Add(x => x.OnChagned, EventCallback.Factory.Create<RsTextBoxArgs>(this, _ => throw new InvalidOperationException())));
        await Assert.ThrowsAsync<InvalidOperationException>(() => failing.InvokeAsync(() => failing.Instance.JS_Change_Value("보류")));
    }

    /// <summary>
    /// RsTextBoxCodeSelect pairs a text input with a code table: DataBind loads rows, Enter filters
    /// them and writes the text into Path, clicking a row raises OnSaved, and Search lists matching
    /// item masters.
    /// </summary>
    [Fact]
    public async Task J14_RsTextBoxCodeSelect_EnterFiltersRowClickRaisesOnSavedSearchFillsFromItemMasters()
    {
        using var ctx = new RxTestContext();
        var item = new ItemMaster();
        var saved = new List<RsTextBoxCodeSelect.CodeViewModel>();
        var cut = ctx.Render<RsTextBoxCodeSelect>(p => p.Add(x => x.ItemSource, item).Add(x => x.Path, "ItemType")
            .Add(x => x.OnSaved, EventCallback.Factory.Create<RsTextBoxCodeSelect.CodeViewModel>(this, saved.Add)));
        // Rows() reads the first cell of each master row, giving the codes in display order.
        string[] Rows() => cut.FindAll("tbody tr.k-master-row").Select(r => r.QuerySelector("td").TextContent).ToArray();
        // Converts the ITEM_TYPE code group into the view model the component binds.
        var codes = AppCommon.GetCodeItems("ITEM_TYPE").Select(c => new RsTextBoxCodeSelect.CodeViewModel { CodeValue = c.CodeValue, CodeName = c.CodeName }).ToList();
        await cut.InvokeAsync(() => cut.Instance.DataBind(codes));
        await cut.InvokeAsync(() => cut.Instance.DataBind(codes)); // 다시 불러도 목록은 한 벌
        cut.Render(); // DataBind(items) 는 다시 그리지 않는다: 부르는 쪽이 다시 그릴 때 보인다
        // Three rows after two DataBind calls confirms the second call replaced the list rather
        // than appending to it.
        Assert.Equal(["FG", "SM", "RM"], Rows());

        await cut.Find("span input").InputAsync(new ChangeEventArgs { Value = "제품" });
        // The text arrives through an input event; Enter on the span then applies it both to the
        // record and to the filter.
        await cut.Find("span").KeyDownAsync(new KeyboardEventArgs { Key = "Enter" });
        Assert.Equal("제품", item.ItemType);
        // The filter keeps FG and SM and drops RM.
        Assert.Equal(["FG", "SM"], Rows());
        // The second visible row after filtering is SM, and OnSaved receives its view model
        // exactly once.
        await cut.FindAll("tbody tr.k-master-row")[1].ClickAsync(new());
        Assert.Equal("SM", Assert.Single(saved).CodeValue);

        // Search with M8 leaves a single row, the item code FG-1002, so the table then lists item
        // masters.
        await cut.InvokeAsync(() => cut.Instance.Search("M8"));
        Assert.Equal(["FG-1002"], Rows());

        // 읽기 전용이면 입력란도 읽기 전용; 받는 쪽의 실패는 스크립트의 호출로 돌아간다
        var ro = ctx.Render<RsTextBoxCodeSelect>(p => p.Add(x => x.Readonly, true)
            .Add(x => x.OnChagned, EventCallback.Factory.Create<RsTextBoxArgs>(this, _ => throw new InvalidOperationException())));
        Assert.True(ro.Find("span input").HasAttribute("readonly"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => ro.InvokeAsync(() => ro.Instance.JS_Change_Value("x")));
    }

    /// <summary>
    /// RsWithScaner registers scanner support with the script on Start, forwards text given to
    /// Change_Value to OnScanned, and stops scanner support when disposed.
    /// </summary>
    [Fact]
    public async Task J15_RsWithScaner_ScannedTextRaisesOnScanned()
    {
        using var ctx = new RxTestContext();
        var scanned = new List<string>();
        var cut = ctx.Render<RsWithScaner>(p => p.Add(x => x.ID, "scan1").Add(x => x.TriggerKey, "Tab").Add(x => x.TriggerKeyCode, 9)
            .Add(x => x.OnScanned, EventCallback.Factory.Create<RsTextBoxArgs>(this, a => scanned.Add(a.Text))));

        await cut.InvokeAsync(cut.Instance.Start);
        // scanerSupportInit receives the trigger key name and its key code, Tab and 9.
        Assert.Equal(["Tab", 9], ctx.JsCalls("AppCommon.scanerSupportInit").Single());
        var support = ctx.JsCalls("AppCommon.scanerSupport").Single();
        // scanerSupport receives the ID and the callback name; index 1 is not compared.
        Assert.Equal(("scan1", "Change_Value"), (support[0], support[2]));
        await cut.InvokeAsync(() => cut.Instance.Change_Value("LOT-2024-001"));
        // Disposing all components must yield exactly one stopScanerSupport call.
        await ctx.Renderer.DisposeComponents();

        Assert.Equal(["LOT-2024-001"], scanned);
        Assert.Single(ctx.JsCalls("AppCommon.stopScanerSupport"));
    }

    /// <summary>
    /// RsValidation initialises a script check for its form ID, and Validation returns the script's
    /// answer.
    /// </summary>
    [Fact]
    public async Task J16_RsValidation_ValidationSaysWhetherRequiredFieldsAreFilled()
    {
        using var ctx = new RxTestContext();
        // Setup returns a handler whose result can be set later; the false set before Validation
        // runs shows the returned value comes from the script.
        var answer = ctx.JSInterop.Setup<bool>("RsValidation.validation", _ => true);
        var cut = ctx.Render<RsValidation>(p => p.Add(x => x.ID, "form1")
            .AddChildContent<RsTextbox>(t => t.Add(x => x.IsRequired, true).Add(x => x.Title, "품명")));
        // Until polls because the init call is not recorded by the time Render returns.
        await RxTestContext.Until(() => ctx.JsCalls("RsValidation.init").Count > 0);
        // The form ID is the second init argument.
        Assert.Equal("form1", ctx.JsCalls("RsValidation.init").Single()[1]);

        answer.SetResult(false);
        Assert.False(await cut.InvokeAsync(() => cut.Instance.Validation()));
        // One validation call, whose arguments after the first are the form ID and true.
        Assert.Equal(["form1", true], ctx.JsCalls("RsValidation.validation").Single().Skip(1));
    }
}
