/*
 * Wraps child content in a div carrying the component's ID. One second after the first render, it
 * registers that div with script through RsValidation.init, passing a .NET reference. Validation
 * then asks script's RsValidation.validation to check the wrapped content and returns the bool it
 * gets back.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Primitives;
using System.Linq.Expressions;
using Telerik.Blazor.Components;
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components.Authorization;
using RxMES.Core.Model.System;
using Elvavo.RxControls.Data.Entity;
using JalveTec.Common;

using Telerik.Blazor;
using Telerik.DataSource.Extensions;
using Microsoft.JSInterop;
using System.Net.Http;
using System.Net.Http.Json;
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Http;
using JalveTec.RsComponent;
using JalveTec.Services;

namespace JalveTec.RxComponents.Component
{
    public class RsValidation : RsComponentBase
    {
        [Parameter] public string FormID { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        [Inject] private AppDataService AppDataSvc { get; set; } = null;
        [Inject] private BlazorDownloadFile.IBlazorDownloadFileService DownFileService { get; set; } = null;
        [Inject] private NavigationManager NavManager { get; set; } = null;
        [Inject] private Common.Services.CommonJSRuntime JS { get; set; } = null;
        [Inject] private _keenthemes.IKTTheme KTTheme { get; set; } = null;

        private DotNetObjectReference<RsValidation> DotNet { get; set; }
      
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", ID);
            builder.AddAttribute(2, "class", "w-100");
            builder.AddContent(3, ChildContent);
            builder.CloseElement();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // DotNet is set only after this one-second wait, so a Validation call made earlier
                // passes a null reference to the script.
                await Task.Delay(1000);
                DotNet = DotNetObjectReference.Create(this);
                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsValidation.init", DotNet, ID, "");
            }
        }

        /// <summary>
        /// Forwards isAlert to the script, which decides whether alerts are shown, and returns the
        /// script's bool. It re-renders afterwards, whether or not the call succeeds.
        /// </summary>
        public async Task<bool> Validation( bool isAlert = true)
        {
            try
            {
                return await JS.TryInvokeAsync<bool>("RsValidation.validation", DotNet, this.ID, isAlert);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally {

                StateHasChanged();

            }
        }

      
    }
}
