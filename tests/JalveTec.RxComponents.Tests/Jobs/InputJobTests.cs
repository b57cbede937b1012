using Bunit;
using JalveTec.Common.AppCommon;
using JalveTec.RsComponent;
using JalveTec.RxComponents.Component;
using Microsoft.AspNetCore.Components;
using RxMES.Core.Model.BS;
using RxMES.Core.Model.MM;
using Xunit;

namespace JalveTec.RxComponents.Tests.Jobs;

public class InputJobTests
{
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

        await button.Find("button").ClickAsync(new());

        Assert.Equal(1, clicked);
        Assert.Equal("btn1", Assert.Single(ctx.JsCalls("RsButton.indicatorOn"))[0]);
        Assert.Equal("btn1", Assert.Single(ctx.JsCalls("RsButton.indicatorOff"))[0]);
    }

    [Fact]
    public async Task J02_RsToggleButton_ClickSwitchesContentAndRaisesOnClick()
    {
        using var ctx = new RxTestContext();
        var states = new List<bool>();
        var cut = ctx.Render<RsToggleButton>(p => p
            .Add(x => x.OnClick, EventCallback.Factory.Create<bool>(this, states.Add))
            .Add(x => x.SelectedChildContent, "켜짐")
            .Add(x => x.UnSelectedChildContent, "꺼짐"));
        Assert.Equal("꺼짐", cut.Find("button").TextContent);

        await cut.Find("button").ClickAsync(new());
        Assert.Equal("켜짐", cut.Find("button").TextContent);
        await cut.Find("button").ClickAsync(new());

        Assert.Equal("꺼짐", cut.Find("button").TextContent);
        Assert.Equal([true, false], states);
    }

    [Fact]
    public async Task J03_RsCheckBox_RsSwitch_TickingBindsTheBool()
    {
        using var ctx = new RxTestContext();
        var item = new ItemMaster();
        var checkArgs = new List<bool>();
        var box = ctx.Render<RsCheckBox>(p => p.Add(x => x.ItemSource, item).Add(x => x.Path, "IsRemove")
            .Add(x => x.OnChagned, EventCallback.Factory.Create<RsCheckBoxArgs>(this, a => checkArgs.Add(a.IsChecked))));
        var sw = ctx.Render<RsSwitch>(p => p.Add(x => x.ItemSource, item).Add(x => x.Path, "IsUse")
            .Add(x => x.OnChagned, EventCallback.Factory.Create<RsCheckBoxArgs>(this, a => checkArgs.Add(a.IsChecked))));

        await box.Find("input").ChangeAsync(new ChangeEventArgs { Value = true });
        await sw.Find("input").ChangeAsync(new ChangeEventArgs { Value = false });

        Assert.True(item.IsRemove);
        Assert.False(item.IsUse);
        Assert.Equal([true, false], checkArgs);
    }

    [Fact]
    public async Task J04_RsTextbox_EachKindShowsItsInputTypingBindsAndEventsArrive()
    {
        using var ctx = new RxTestContext();
        var shown = new Dictionary<RsTextBoxTypes, string>
        {
            [RsTextBoxTypes.Textbox] = "input[type=text]", [RsTextBoxTypes.Password] = "input[type=password]",
            [RsTextBoxTypes.TextArea] = "textarea", [RsTextBoxTypes.Numeric] = "input[type=number]",
            [RsTextBoxTypes.Html] = "textarea.RxTextBoxHtml", [RsTextBoxTypes.TelerikTextBox] = "input",
            [RsTextBoxTypes.Masked] = "input[placeholder='__:__']", [RsTextBoxTypes.TimePicker] = "input[type=time][step='60']",
            [RsTextBoxTypes.LongTimePicker] = "input[type=time][step='1']",
        };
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
        var init = ctx.JsCalls("RsTextbox.init").Last();
        Assert.Equal(["txt1", "Textbox"], init.Take(2));
        Assert.Equal("Change_Value", init[3]);
        Assert.Equal("볼트", cut.Find("input").GetAttribute("value"));

        await cut.InvokeAsync(() => cut.Instance.JS_Change_Value("너트"));
        await cut.InvokeAsync(() => cut.Instance.JS_KeyDown("Enter"));
        await cut.InvokeAsync(() => cut.Instance.JS_KeyUp(13));

        Assert.Equal("너트", item.ItemName);
        Assert.Equal("너트", cut.Instance.Value);
        Assert.Equal(["Enter", "13"], keys);
        await cut.InvokeAsync(() => cut.Instance.OnCancel());
        cut.WaitForAssertion(() => Assert.Equal(["너트", "esc"], changed));
    }

    [Fact]
    public async Task J05_RxTextbox_TypingBindsEscSendsEscAndValueCanBeRead()
    {
        using var ctx = new RxTestContext();
        var item = new ItemMaster { ItemSpec = "M6" };
        var changed = new List<string>();
        var cut = ctx.Render<RxTextbox>(p => p
            .Add(x => x.ID, "rx1").Add(x => x.ItemSource, item).Add(x => x.Path, "ItemSpec")
            .Add(x => x.OnChagned, EventCallback.Factory.Create<RsTextBoxArgs>(this, a => changed.Add(a.Text))));
        Assert.Equal("M6", cut.Find("input").GetAttribute("value"));
        Assert.Equal("M6", cut.Instance.Value);

        await cut.InvokeAsync(() => cut.Instance.JS_Change_Value("M8x25"));
        Assert.Equal("M8x25", item.ItemSpec);
        await cut.InvokeAsync(() => cut.Instance.OnEsc());

        Assert.Equal("ESC", item.ItemSpec);
        Assert.Equal(["M8x25", "ESC"], changed);
        Assert.Equal(["rx1", "Textbox"], ctx.JsCalls("RsTextbox.init").Single().Take(2));
    }

    [Fact]
    public async Task J06_RsNumeric_EditingTheNumberBindsIt()
    {
        using var ctx = new RxTestContext();
        var item = new ItemMaster { ItemSePrice = 120 };
        RsNumericArgs args = null;
        var cut = ctx.Render<RsNumeric<decimal>>(p => p
            .Add(x => x.ItemSource, item).Add(x => x.Path, "ItemSePrice").Add(x => x.Value, item.ItemSePrice)
            .Add(x => x.OnChagned, EventCallback.Factory.Create<RsNumericArgs>(this, a => args = a)));

        await cut.Find("input").ChangeAsync(new ChangeEventArgs { Value = "1500" });

        Assert.Equal(1500m, item.ItemSePrice);
        Assert.Equal(1500m, args.Value);
        Assert.Same(item, args.ItemSource);
    }
}
