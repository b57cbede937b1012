/*
 * Renders only a fixed h3 heading reading RsRadio; it has no parameters, keeps no state and
 * handles no events.
 */
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using JalveTec.Common.Services;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Services;

namespace JalveTec.RxComponents.Component
{
    public class RsRadio : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The single markup frame never depends on state, so every render produces the same
            // output.
            builder.AddMarkupContent(0, "<h3>RsRadio</h3>");
        }

        [Inject]
        private AppDataService AppDataSvc { get; set; }
        [Inject]
        private IBlazorDownloadFileService DownFileService { get; set; }
        [Inject]
        private NavigationManager NavManager { get; set; }
        [Inject]
        private CommonJSRuntime JS { get; set; }
        [Inject]
        private IKTTheme KTTheme { get; set; }
    }
}
