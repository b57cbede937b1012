/*
 * Starts the example server app. It copies the AppCommon settings into the static AppCommon
 * fields, creates the upload folders, and loads AppCommon. It reads one user from the database to
 * act as the signed-in user, registers the interactive server services, and then maps the Razor
 * components together with a download endpoint that serves each registered file once.
 */
using Elvavo.RxControls.Data.Entity;
using Elvavo.RxEntityFramework;
using JalveTec.Common.AppCommon;
using JalveTec.Common.Services;
using JalveTec.RxComponents._keenthemes;
using JalveTec.RxControls.Components;
using JalveTec.Services;
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components.Server.Circuits;
using ReportServer;
using RxMES.Core.Model.Base;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets(); // 라이브러리와 패키지의 _content/ 자산 (게시하지 않고 실행할 때)

// 설정(appsettings.json) → AppCommon. 업로드 폴더는 예제 폴더 기준이며 시작할 때 만듭니다.
var settings = builder.Configuration.GetSection("AppCommon");
AppCommon.Mesnstr = settings["Mesnstr"];
// If DataBaseType is missing from the settings, MySQL is used.
AppCommon.DataBaseType = settings.GetValue("DataBaseType", DataBaseTypes.MySQL);
// Relative folder settings resolve under the content root. CreateDirectory returns the folder if
// it already exists, so a restart reuses it, and the stored path is absolute. If the setting is
// missing, Path.Combine throws ArgumentNullException.
AppCommon.UploadImgPath = Directory.CreateDirectory(Path.Combine(builder.Environment.ContentRootPath, settings["UploadImgPath"])).FullName;
AppCommon.UnsafeUploadPath = Directory.CreateDirectory(Path.Combine(builder.Environment.ContentRootPath, settings["UnsafeUploadPath"])).FullName;
await AppCommon.LoadAsync();

// 로그인 대역: 설정의 SignIn:LoginID 사용자를 DB에서 읽어 모든 연결의 로그인 사용자(AppDataService.LoginInfo)로 씁니다.
var loginInfo = await new EntityRepository<UsersV2>()
    .SetFilter(x => x.LoginID, FilterTypes.Equal, builder.Configuration["SignIn:LoginID"])
    .FirstOrDefaultAsync(AppCommon.CreateDac());

builder.Services.AddRazorComponents()
    .AddInteractiveServerComponents()
    .AddHubOptions(o => o.MaximumReceiveMessageSize = 10 * 1024 * 1024); // 카메라 캡처의 data URL
// loginInfo is read only once, at startup. Every circuit's AppDataService therefore holds this
// same user object, or null when no row matched the LoginID.
builder.Services.AddScoped(_ => new AppDataService { LoginInfo = loginInfo });
builder.Services.AddScoped<CommonJSRuntime>();
builder.Services.AddScoped<CircuitHandler, CommonCircuitHandler>();
builder.Services.AddSingleton<IKTTheme, KTTheme>();
builder.Services.AddBlazorDownloadFile();
builder.Services.AddHttpContextAccessor();
builder.Services.AddHttpClient();
// Registers a plain HttpClient taken from the factory, so components can inject HttpClient
// directly.
builder.Services.AddScoped(sp => sp.GetRequiredService<IHttpClientFactory>().CreateClient());

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
// AddAdditionalAssemblies lets routing find routable components in the assembly that contains
// BaseComponent.
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(JalveTec.RxComponents.BaseComponent).Assembly);

// 업로드 컴포넌트가 등록한 파일(일회용 키)을 내려줍니다.
app.MapGet("/api/download/{key}", (string key) =>
    AppCommon.FileDownloadRegistry.TryRemove(key, out var file) && File.Exists(file.ServerFilePath)
        ? Results.File(Path.GetFullPath(file.ServerFilePath), file.ContentType ?? "application/octet-stream", file.Name)
        : Results.NotFound());

app.MapReportServerStandIn();

app.Run();

public partial class Program { }
