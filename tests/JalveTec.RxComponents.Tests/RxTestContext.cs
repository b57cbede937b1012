using BlazorDownloadFile;
using Bunit;
using JalveTec.Common.AppCommon;
using JalveTec.Common.Services;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Services;
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using RxMES.Core.Model.Base;

namespace JalveTec.RxComponents.Tests;

/// <summary>
/// bUnit context with the services the host registers: the library's own services, the stand-ins, and the
/// local MariaDB that .ci/run starts (the host's appsettings point at the same database). JS interop is loose:
/// calls are recorded and answered with defaults unless a test sets them up.
/// </summary>
public class RxTestContext : BunitContext
{
    public const string ConnectionString = "Server=127.0.0.1;Port=3306;Database=rxmes;User=rxmes;Password=rxmes";

    private static readonly Lazy<Task> MasterData = new(() =>
    {
        AppCommon.Mesnstr = ConnectionString;
        return AppCommon.LoadAsync();
    });

    public AppDataService AppData { get; } = new() { LoginInfo = new UsersV2 { UserID = 1, LoginID = "admin", UserName = "관리자" } };

    public RxTestContext()
    {
        AppCommon.Mesnstr = ConnectionString;
        MasterData.Value.GetAwaiter().GetResult();
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddSingleton(AppData);
        Services.AddScoped<CommonJSRuntime>();
        Services.AddScoped<CircuitHandler, CommonCircuitHandler>();
        Services.AddSingleton<IKTTheme, KTTheme>();
        Services.AddBlazorDownloadFile();
        Services.AddHttpContextAccessor();
        Services.AddHttpClient();
        Services.AddScoped(sp => sp.GetRequiredService<IHttpClientFactory>().CreateClient());
        AddAuthorization();
    }

    /// <summary>The arguments of every JS call made to <paramref name="identifier"/>, in order.</summary>
    public IReadOnlyList<IReadOnlyList<object>> JsCalls(string identifier)
        => JSInterop.Invocations[identifier].Select(i => (IReadOnlyList<object>)i.Arguments).ToList();

    /// <summary>Waits up to 5 s until <paramref name="done"/> holds: for work that ends without a render
    /// (a JS call after a delay, a log row written in the background).</summary>
    public static async Task Until(Func<Task<bool>> done)
    {
        for (var i = 0; i < 100 && !await done(); i++) await Task.Delay(50);
    }

    public static Task Until(Func<bool> done) => Until(() => Task.FromResult(done()));
}
