/*
 * Checks several helpers, each on objects built inside its own test. DiagramBuilder turns a
 * CustomLotNode tree into a BlazorDiagram's nodes, ports and links. RxDebouncer keeps only the
 * last call for one caller. RxEntityTemplateParser fills templates from a model, by placeholder or
 * by Razor. HangulHelper reduces syllables to initial consonants. ExampleJsInterop runs against a
 * bUnit module mock, and the test counts SampleData's change notifications.
 */
using System.ComponentModel;
using Blazor.Diagrams;
using Blazor.Diagrams.Core.Anchors;
using Blazor.Diagrams.Core.Models;
using Bunit;
using JalveTec.Dev.DEV.RxGridDemo;
using JalveTec.RxComponents.C2024._01;
using JalveTec.RxComponents.C2024._02;
using RxMES.Core.Model.BS;
using Xunit;

namespace JalveTec.RxComponents.Tests;

public class HelperJobTests
{
    [Fact]
    public void J57_DiagramBuilder_LaysOutTreeWithPortsAndLinks()
    {
        var root = new CustomLotNode("root");
        var a = new CustomLotNode("a");
        var b = new CustomLotNode("b");
        var hidden = new CustomLotNode("hidden") { IsDisplay = false };
        var c = new CustomLotNode("c");
        root.Items.AddRange([a, b]);
        b.Items.Add(hidden);
        hidden.Items.Add(c);
        var diagram = new BlazorDiagram();

        DiagramBuilder.Build(diagram, root);

        // Only root, a, b and c become nodes, with columns 250 apart by depth and rows 150 apart.
        // In column 1, a takes row 0 and b takes row 1, and c keeps b's row.
        Assert.Equal(4, diagram.Nodes.Count);
        Assert.Equal((0d, 0d), (root.Position.X, root.Position.Y));
        Assert.Equal((250d, 0d), (a.Position.X, a.Position.Y));
        Assert.Equal((250d, 150d), (b.Position.X, b.Position.Y));
        // 숨은 노드는 열을 차지하지 않으므로 c 는 b 의 다음 열에 선다
        Assert.Equal((500d, 150d), (c.Position.X, c.Position.Y));
        // Root gets only a right port and a only a left one. c, whose parent is hidden, gets no
        // left port and no link, so the two links are root → a and root → b.
        Assert.NotNull(root.GetPort(PortAlignment.Right));
        Assert.Null(root.GetPort(PortAlignment.Left));
        Assert.NotNull(a.GetPort(PortAlignment.Left));
        Assert.Null(a.GetPort(PortAlignment.Right));
        Assert.Null(c.GetPort(PortAlignment.Left));
        Assert.Equal(2, diagram.Links.Count);
        Assert.All(diagram.Links, l => Assert.Same(root, ((SinglePortAnchor)l.Source).Port.Parent));

        // 두 부모(x, y)에 걸린 로트는 한 번만 놓이고, 그 로트의 링크도 한 번이다
        var lot = new CustomLotNode("lot");
        var x = new CustomLotNode("x") { Items = [lot] };
        var y = new CustomLotNode("y") { Items = [lot] };
        lot.Items.Add(new CustomLotNode("z"));
        var merged = new BlazorDiagram();
        DiagramBuilder.Build(merged, new CustomLotNode("top") { Items = [x, y] });
        // The nodes are top, x, y, lot and z. The links are top → x, top → y, x → lot, y → lot and
        // lot → z, so lot's own link to z is made once and the count is five rather than six.
        Assert.Equal(5, merged.Nodes.Count);
        Assert.Equal(5, merged.Links.Count);
    }

    [Fact]
    public async Task J65_RxDebouncer_RunsOnlyTheLastCallInTheDelay()
    {
        var caller = new object();
        var runs = new List<int>();
        // Both calls use the same caller and a 200 ms delay, so the second replaces the first. The
        // first task must still complete, or Task.WhenAll would never return.
        var first = RxDebouncer.Debounce(() => { runs.Add(1); return Task.CompletedTask; }, 200, caller);
        var second = RxDebouncer.Debounce(() => { runs.Add(2); return Task.CompletedTask; }, 200, caller);
        await Task.WhenAll(first, second);

        Assert.Equal([2], runs);
    }

    [Fact]
    public void J64_RxEntityTemplateParser_FillsATemplateFromTheModel()
    {
        var customer = new Customer { CustID = 2, CustCode = "C0002", CustCodeName = "대성정밀" };

        var parsed = RxEntityTemplateParser.Parse("<div class=\"d-flex justify-content-between\"><b>{model:CustCodeName}</b> ({CustCode})</div>", customer, false);
        // The fourth argument reaches the template as Item1, and GetPropValue can be called inside
        // it. In the test setup AppCommon.DataBaseType must render as MySQL, and CustID 2 > 1
        // makes the <i> branch appear.
        var razor = RxEntityTemplateParser.RenderWithRazorEngine(
            "<b>@Model.CustCodeName</b>@if (Model.CustID > 1) {<i>@GetPropValue(Model, \"CustCode\")</i>} @Item1 @AppCommon.DataBaseType", customer, false, "수량 3");

        Assert.Equal("<div class=\"d-flex justify-content-between\"><b>대성정밀</b> (C0002)</div>", parsed);
        Assert.Equal("<b>대성정밀</b><i>C0002</i> 수량 3 MySQL", razor);

        // 같은 모델을 고친 뒤 다시 채우면 고친 값이 나온다
        Assert.Equal("<b>대성정밀</b>", RxEntityTemplateParser.Parse("<b>{model:CustCodeName}</b>", customer));
        customer.CustCodeName = "대성정밀2";
        Assert.Equal("<b>대성정밀2</b>", RxEntityTemplateParser.Parse("<b>{model:CustCodeName}</b>", customer));
    }

    [Fact]
    public void J66_HangulHelper_ExtractsTheInitialConsonants()
    {
        // Characters outside the Hangul syllables pass through unchanged: here the space, the
        // Latin letters, the digits and the hyphen.
        Assert.Equal("ㅎㄱ MES-2024", HangulHelper.ExtractInitials("한국 MES-2024"));
        // 가 and 힣 are the first and last Hangul syllables, and 까 checks that a double initial
        // gives ㄲ.
        Assert.Equal("ㄱㄲㅎ", HangulHelper.ExtractInitials("가까힣"));
        Assert.Equal("", HangulHelper.ExtractInitials(null));
    }

    [Fact]
    public async Task J67_ExampleJsInterop_PromptReturnsWhatTheBrowserPromptReturns()
    {
        using var ctx = new RxTestContext();
        // The module path must match the one ExampleJsInterop imports. showPrompt is answered only
        // when its argument is 이름?.
        var module = ctx.JSInterop.SetupModule("./_content/JalveTec.RxComponents/exampleJsInterop.js");
        module.Setup<string>("showPrompt", "이름?").SetResult("홍길동");
        await using var interop = new ExampleJsInterop(ctx.JSInterop.JSRuntime);

        Assert.Equal("홍길동", await interop.Prompt("이름?"));
    }

    [Fact]
    public void J68_SampleData_RaisesOneNotificationAChangeAndNoneForTheSameValue()
    {
        var row = new SampleData { ItemCode = "A" };
        var raised = new List<string>();
        row.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        row.ItemCode = "B";
        // Assigning an equal value raises nothing. FrDate = null raises nothing either, so a new
        // row starts with FrDate null.
        row.ItemCode = "B";
        row.Total = 1.5m;
        row.Total = 1.5m;
        row.FrDate = null;

        Assert.Equal(["ItemCode", "Total"], raised);
    }
}
