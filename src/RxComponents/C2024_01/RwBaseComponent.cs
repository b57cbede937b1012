/*
 * A Blazor component base that declares five injected services (app data, file download,
 * navigation, the common JS runtime and the theme) as private properties. Its render and
 * after-render overrides only forward to ComponentBase, and Dispose only sets a private flag.
 */
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;

using JalveTec.Common.Services;
using JalveTec.Services;
using JalveTec.RxComponents._keenthemes;

namespace JalveTec.RxComponents.C2024_01
{
    public class RwBaseComponent : ComponentBase
    {
        #region ======================== Parameter / Service ========================
      

        #endregion

        #region ======================== 이벤트 선언 ==========================
        /// <summary>
        /// Starts false and is set to true by Dispose; nothing else in this class changes it.
        /// </summary>
        bool _IsDispose = false;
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
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            base.BuildRenderTree(__builder);
        }

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
           
            return base.OnAfterRenderAsync(firstRender);
        }
        public void Dispose()
        {
            _IsDispose = true;
        }
    }
}
