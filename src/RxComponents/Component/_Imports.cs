/*
 * Declares a plain class that does not derive from ComponentBase. It holds the same five private
 * [Inject] service properties as RwBaseComponent and a protected Execute method.
 */
using Microsoft.AspNetCore.Components;

using JalveTec.Common.Services;
using JalveTec.Services;
using JalveTec.RxComponents._keenthemes;
namespace JalveTec.RxComponents.Component
{
    public class _Imports
    {
        #region ======================== Parameter / Service ========================
        [Inject]
        AppDataService AppDataSvc { set; get; } = null!;
        [Inject]
        BlazorDownloadFile.IBlazorDownloadFileService DownFileService { set; get; } = null!;
        [Inject]
        NavigationManager NavManager { set; get; } = null!;
        [Inject]
        CommonJSRuntime JS { set; get; } = null!;
        [Inject]
        IKTTheme KTTheme { set; get; } = null!;
        #endregion
        /// <summary>
        /// Has an empty body, so calling it does nothing.
        /// </summary>
        protected void Execute()
        {
        }

    }
}
