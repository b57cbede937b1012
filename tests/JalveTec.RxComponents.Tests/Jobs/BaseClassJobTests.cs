/*
 * Subclasses of BasePage, BaseLayout and BaseEmptyLayout record which overridden hooks ran, and
 * RxTestContext renders them. The tests check hook order in a live render and in a prerender, and
 * user lookup, script loading, window opening, the resizeContent callback and TabPageItem
 * disposal. FixedHttpContextAccessor sets the request the component sees, so one page type can be
 * driven as live or as prerendered. A failed script load is confirmed by counting rows in the
 * BASE_ErrorLog table.
 */
using System.Reflection;
using Bunit;
using JalveTec.Common;
using JalveTec.Common.AppCommon;
using JalveTec.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Xunit;

namespace JalveTec.RxComponents.Tests.Jobs;

/// <summary>A page as the host writes one on BasePage: it records which base hooks ran.</summary>
public class HookPage : BasePage
{
    public List<string> Hooks { get; } = new();
    /// <summary>
    /// Counts OnBaseDisposeAsync calls, so a test can tell that a second dispose did nothing.
    /// </summary>
    public int Disposed { get; private set; }
    protected override Task OnBaseInitializedAsync() { Hooks.Add("init"); return Task.CompletedTask; }
    /// <summary>
    /// Unlike HookLayout's override, this one also calls the base implementation after recording.
    /// </summary>
    protected override async Task OnBaseAfterRenderAsync(bool firstRender) { Hooks.Add($"after:{firstRender}"); await base.OnBaseAfterRenderAsync(firstRender); }
    protected override Task OnClientSideFirstRenderAsync() { Hooks.Add("client"); return Task.CompletedTask; }
    protected override ValueTask OnBaseDisposeAsync() { Disposed++; return ValueTask.CompletedTask; }
}

/// <summary>A layout as the host's MainLayout derives from BaseLayout.</summary>
public class HookLayout : BaseLayout
{
    public List<string> Hooks { get; } = new();
    protected override Task OnBaseInitializedAsync() { Hooks.Add("init"); return Task.CompletedTask; }
    protected override Task OnBaseAfterRenderAsync(bool firstRender) { Hooks.Add($"after:{firstRender}"); return Task.CompletedTask; }
}

public class HookEmptyLayout : BaseEmptyLayout
{
    public List<string> Hooks { get; } = new();
    protected override Task OnBaseInitializedAsync() { Hooks.Add("init"); return Task.CompletedTask; }
}

/// <summary>The request a prerender runs in (or none, live).</summary>
public class FixedHttpContextAccessor : IHttpContextAccessor
{
    public HttpContext HttpContext { get; set; }
}

public class BaseClassJobTests
{
    [Fact]
    public async Task J62_BaseClasses_RunTheirHooksLiveAndServeScriptsUsersAndWindows()
    {
        using var ctx = new RxTestContext();
        object rendered = null;
        var page = ctx.Render<HookPage>(p => p.Add(x => x.OnRendered, (object o) => rendered = o));

        // In a live render, the client hook runs between init and the first after-render.
        Assert.Equal(["init", "client", "after:True"], page.Instance.Hooks);
        Assert.Same(page.Instance, rendered);
        // The test awaits the client-side first render before reading the user. User id 1 is the
        // id that the Rows query below filters on.
        await page.Instance.WaitForClientSideFirstRenderAsync();
        Assert.Equal(1, page.Instance.GetUserId());
        Assert.Same(ctx.AppData.LoginInfo, page.Instance.GetUserInfo());
        ctx.JSInterop.Setup<bool>("loadScript", "_content/JalveTec.RxComponents/js/rs-charts.js").SetResult(true);
        Assert.True(await page.Instance.LoadScript("_content/JalveTec.RxComponents/js/rs-charts.js"));

        var layout = ctx.Render<HookLayout>();
        var empty = ctx.Render<HookEmptyLayout>();
        Assert.Equal(["init", "after:True"], layout.Instance.Hooks);
        Assert.Equal(["init"], empty.Instance.Hooks);
        await layout.Instance.WaitForClientSideFirstRenderAsync();
        await layout.Instance.NewWindow("/CustomerSearch");
        // Exactly one call to the JS identifier open is expected. Its arguments are the URL,
        // "_blank" and the login info object.
        Assert.Equal(["/CustomerSearch", "_blank", ctx.AppData.LoginInfo], ctx.JsCalls("open").Single());
        // GetMethods also returns inherited public methods, so each layout must expose a
        // [JSInvokable("resizeContent")] method that takes a single int.
        foreach (var type in new[] { typeof(HookLayout), typeof(HookEmptyLayout) })
            Assert.Contains(type.GetMethods(), m => m.GetCustomAttribute<JSInvokableAttribute>()?.Identifier == "resizeContent" && m.GetParameters().Single().ParameterType == typeof(int));
        // The call goes through the renderer's dispatcher, where component state must be changed.
        await layout.InvokeAsync(() => layout.Instance.JS_ResizeContent(640));
        Assert.Empty(ctx.Render<BaseApp>().Markup);
    }

    [Theory]
    [InlineData(null, true)]
    [InlineData("*/*", true)]
    [InlineData("text/html,application/xhtml+xml", false)]
    public void BaseComponent_RunsItsLiveHooksOnlyOutsideAPrerender(string accept, bool live)
    {
        using var ctx = new RxTestContext();
        var request = accept == null ? null : new DefaultHttpContext();
        if (request != null) request.Request.Headers.Accept = accept;
        // The accessor is registered before the first Render, because bUnit refuses new services
        // once rendering has begun.
        ctx.Services.AddSingleton<IHttpContextAccessor>(new FixedHttpContextAccessor { HttpContext = request });
        object rendered = null;

        var page = ctx.Render<HookPage>(p => p.Add(x => x.OnRendered, (object o) => rendered = o));

        Assert.Equal(live ? new[] { "init", "client", "after:True" } : new[] { "client" }, page.Instance.Hooks);
        Assert.Equal(live, rendered != null);
    }

    [Fact]
    public async Task BaseComponent_LoadScriptReportsAFailedLoadAsFalseAndLogsIt()
    {
        using var ctx = new RxTestContext();
        var page = ctx.Render<HookPage>().Instance;
        // The Guid makes the message unique, so the count finds only this test's log row.
        var message = "no such script " + Guid.NewGuid();
        ctx.JSInterop.Setup<bool>("loadScript", "missing.js").SetException(new JSException(message));

        Assert.False(await page.LoadScript("missing.js"));

        long Rows() => Convert.ToInt64(AppCommon.CreateDac().ExecuteScalarAsync("SELECT COUNT(*) FROM `BASE_ErrorLog` WHERE `UserID` = 1 AND `Message` = @Message",
            new Dictionary<string, object> { ["@Message"] = message }).GetAwaiter().GetResult());
        // The log is written asynchronously, so the test polls until a row appears and then
        // requires exactly one row.
        await RxTestContext.Until(() => Rows() > 0);
        Assert.Equal(1, Rows());
    }

    [Fact]
    public async Task J63_TabPageItem_DisposesItsPageAndParametersOnce()
    {
        var page = new HookPage();
        var parameters = new Dictionary<string, object> { ["MenuCode"] = "BS010" };
        var tab = new TabPageItem { TabBasePage = page, MetaData = new ComponentMetadata { ComponentParameters = parameters }, MenuItem = new() };

        await tab.DisposeAsync();
        // The second call must change nothing. The page's Disposed count stays at 1, and the
        // emptied dictionary and nulled references show the first call released everything.
        await tab.DisposeAsync();

        Assert.Equal(1, page.Disposed);
        Assert.Empty(parameters);
        Assert.Null(tab.TabBasePage);
        Assert.Null(tab.MetaData);
        Assert.Null(tab.MenuItem);
    }
}
