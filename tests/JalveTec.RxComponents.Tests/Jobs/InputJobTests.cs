using Bunit;
using JalveTec.RxComponents.Component;
using Microsoft.AspNetCore.Components;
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
}
