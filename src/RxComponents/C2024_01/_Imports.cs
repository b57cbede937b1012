/*
 * Declares the five services injected across this namespace's components, plus an empty Execute
 * method; the class derives from nothing and renders nothing.
 */
using Microsoft.AspNetCore.Components;
using BlazorDownloadFile;
using JalveTec.Services;
using JalveTec.Common.Services;
using JalveTec.RxComponents._keenthemes;

namespace JalveTec.RxComponents.C2024_01
{
    public class _Imports
    {
        /// <summary>
        /// Has no body, so calling it has no effect.
        /// </summary>
        protected void Execute()
        {
        }

        [Inject]
        private AppDataService AppDataSvc { get; set; } = default!;
        [Inject]
        private IBlazorDownloadFileService DownFileService { get; set; } = default!;
        [Inject]
        private NavigationManager NavManager { get; set; } = default!;
        [Inject]
        private CommonJSRuntime JS { get; set; } = default!;
        [Inject]
        private JalveTec.RxComponents._keenthemes.IKTTheme KTTheme { get; set; } = default!;
    }
}
