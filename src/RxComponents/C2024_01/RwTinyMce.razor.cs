/*
 * Renders only a fixed heading; none of the injected services are used by the code here.
 */
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Infrastructure;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Services;

namespace JalveTec.RxComponents.C2024_01;

// [버전 2024-01-01]
public class RwTinyMce : ComponentBase
{
    #region [ :: Dependency Injection :: ]
    [Inject] AppDataService AppDataSvc { get; set; } = null;
    [Inject] IBlazorDownloadFileService DownFileService { get; set; } = null;
    [Inject] NavigationManager NavManager { get; set; } = null;
    [Inject] JalveTec.Common.Services.CommonJSRuntime JS { get; set; } = null;
    [Inject] IKTTheme KTTheme { get; set; } = null;
    #endregion [Dependency Injection]

    #region [ :: Base Methods :: ]
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Static markup with no parameters, so output never changes between renders.
        builder.AddMarkupContent(0, "<h3>RwTinyMce</h3>");
    }
    #endregion

}
