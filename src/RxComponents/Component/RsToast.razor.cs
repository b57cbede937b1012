/*
 * A component that renders only an empty, fixed-position toast container. It shows toasts by
 * asking script to draw them with the caller's title, message, type, date text and extra
 * attributes. The two methods differ only in which script function they call: AppCommon.showToast
 * or AppCommon.showToast2.
 */
using System;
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
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Json;
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Http;
using RxMES.Core;
using JalveTec.RsComponent;
using JalveTec.Services;
using Telerik.DataSource;

namespace JalveTec.RxComponents.Component
{
    public class RsToast:ComponentBase
    {
        [Inject] private AppDataService AppDataSvc { get; set; } = null;
        [Inject] private BlazorDownloadFile.IBlazorDownloadFileService DownFileService { get; set; } = null;
        [Inject] private NavigationManager NavManager { get; set; } = null;
        [Inject] private Common.Services.CommonJSRuntime JS { get; set; } = null;
        [Inject] private _keenthemes.IKTTheme KTTheme { get; set; } = null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Static markup with a fixed id, so two instances on one page would share that id.
            builder.AddMarkupContent(0, "<div id=\"rs_docs_toast_stack_container\" class=\"toast-container position-fixed bottom-50px end-0 p-3 z-index-3\" style=\"bottom:0;\"></div>");
        }

        /// <summary>
        /// Because the method is async void, it returns to the caller once the script call is
        /// pending, with no task to await. The date is passed as ready-made text, so formatting is
        /// the caller's job.
        /// </summary>
        public async void ShowToastMessage(string title, string message, RsToastType type, string date_str, string attrs = "")
        {
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "AppCommon.showToast", title, message, type, date_str , attrs);
        }

        /// <summary>
        /// Same arguments as ShowToastMessage, sent to the second script function instead.
        /// </summary>
        public async void ShowToastMessage2(string title, string message, RsToastType type, string date_str, string attrs = "")
        {
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "AppCommon.showToast2", title, message, type, date_str, attrs);
        }
    }
}
