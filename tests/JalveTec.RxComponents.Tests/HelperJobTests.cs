using Blazor.Diagrams;
using Blazor.Diagrams.Core.Anchors;
using Blazor.Diagrams.Core.Models;
using JalveTec.RxComponents.C2024._01;
using JalveTec.RxComponents.C2024._02;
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

        Assert.Equal(4, diagram.Nodes.Count);
        Assert.Equal((0d, 0d), (root.Position.X, root.Position.Y));
        Assert.Equal((250d, 0d), (a.Position.X, a.Position.Y));
        Assert.Equal((250d, 150d), (b.Position.X, b.Position.Y));
        // 숨은 노드는 열을 차지하지 않으므로 c 는 b 의 다음 열에 선다
        Assert.Equal((500d, 150d), (c.Position.X, c.Position.Y));
        Assert.NotNull(root.GetPort(PortAlignment.Right));
        Assert.Null(root.GetPort(PortAlignment.Left));
        Assert.NotNull(a.GetPort(PortAlignment.Left));
        Assert.Null(a.GetPort(PortAlignment.Right));
        Assert.Null(c.GetPort(PortAlignment.Left));
        Assert.Equal(2, diagram.Links.Count);
        Assert.All(diagram.Links, l => Assert.Same(root, ((SinglePortAnchor)l.Source).Port.Parent));
    }

    [Fact]
    public async Task J65_RxDebouncer_RunsOnlyTheLastCallInTheDelay()
    {
        var caller = new object();
        var runs = new List<int>();
        var first = RxDebouncer.Debounce(() => { runs.Add(1); return Task.CompletedTask; }, 200, caller);
        var second = RxDebouncer.Debounce(() => { runs.Add(2); return Task.CompletedTask; }, 200, caller);
        await Task.WhenAll(first, second);

        Assert.Equal([2], runs);
    }
}
