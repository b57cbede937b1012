/*
 * Code-behind half of a component that only takes injected services (app data, file download,
 * navigation, a JS runtime wrapper and a theme) and declares no parameters, state or methods of
 * its own.
 */
using Elvavo.RxControls.Data.Entity;
using Elvavo.RxEntityFramework;
using Elvavo.RxEntityFramework.DbDac;
using Telerik.Blazor.Components;
using Microsoft.AspNetCore.Components;
using RxMES.Core.Model.BS;
using JalveTec.Services;
using static JalveTec.Common.AppCommon.AppCommon;
using JalveTec.Common.AppCommon;

namespace JalveTec.RxComponents.C2024_01;

public partial class RwDataGridTest : ComponentBase
{
    [Inject] private AppDataService AppDataSvc { get; set; } = null;
    [Inject] private BlazorDownloadFile.IBlazorDownloadFileService DownFileService { get; set; } = null;
    [Inject] private NavigationManager NavManager { get; set; } = null;
    [Inject] private JalveTec.Common.Services.CommonJSRuntime JS { get; set; } = null;
    [Inject] private JalveTec.RxComponents._keenthemes.IKTTheme KTTheme { get; set; } = null;
}
