/*
 * Renders a click-to-toggle popover made of a title area the user clicks and a hidden card holding
 * ChildContent, and captures both as element references. Showing and hiding are left to browser
 * script. After the first render the two references go to rxpopover_init, and each later click,
 * Show or Hide passes the same pair to rxpopover. Every script call goes through
 * TryInvokeVoidAsync with the app's login info.
 */
using Blazor.Diagrams.Core.Geometry;
using BlazorDownloadFile;
using Faker;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using RxMES.Core;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using JalveTec.Services;
using JalveTec.Common.Services;
using JalveTec.RxComponents._keenthemes;

namespace JalveTec.RxComponents.C2024_01
{
    public class RxPopOver : ComponentBase
    {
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

        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Parameter] public RenderFragment? TitleContent { get; set; }
        [Parameter] public string? ID { get; set; }
        [Parameter] public string? Class { get; set; }
        [Parameter] public string? ChildClass { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            // ID is written into the class list rather than into an id attribute. With ID "p1" and
            // Class "ms-2" the root gets "p1 rx-popover rx-popover-root ms-2", and a null ID or
            // Class just leaves that slot empty.
            __builder.AddAttribute(1, "class", ID + " rx-popover rx-popover-root " + Class);
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "rx-popover");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(ShowHidePopOver)));
            __builder.AddAttribute(6, "class", "rx-popover-parent cursor-pointer");
            __builder.AddElementReferenceCapture(7, (__value) => { parentRef = __value; });
            __builder.AddContent(8, TitleContent);
            __builder.CloseElement();
            __builder.AddMarkupContent(9, "\r\n        ");
            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "rx-popover-container");
            __builder.OpenElement(12, "div");
            // The card starts with d-none, so the content stays hidden until the script changes
            // its classes; ChildClass is appended last.
            __builder.AddAttribute(13, "class", "card rx-popover bg-gray-100 rx-popover-content fade show p-2 d-none " + ChildClass);
            __builder.AddElementReferenceCapture(14, (__value) => { containerRef = __value; });
            __builder.AddContent(15, ChildContent);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(16, "\r\n\r\n");
            // The inline styles anchor the card under the title: the container is positioned
            // relative and the content absolute at top:100% with z-index 10, so the card overlays
            // what follows instead of pushing it down.
            __builder.AddMarkupContent(17, "<style>\r\n    .rx-popover-root {\r\n        display: inline-block;\r\n    }\r\n\r\n    .rx-popover-container {\r\n        position:relative;\r\n    }\r\n\r\n        .rx-popover-container  .rx-popover-content {\r\n            \r\n            position:absolute;\r\n            top:100%;\r\n            min-width:100px;\r\n            z-index:10;\r\n        }\r\n</style>");
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await Task.Delay(0);
            // Element references are filled in only once the elements exist in the browser, so the
            // init call waits for the first render, and later renders do not repeat it.
            if (firstRender == true)
            {
                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo,
                    "rxpopover_init",
                    new object[] { containerRef, parentRef });
            }
        }

        private ElementReference parentRef;
        private ElementReference containerRef;

        // Add a showLayer variable with an initial value of true
        bool showLayer = true;

        /// <summary>
        /// Runs on clicks of the title area; unlike Show and Hide it passes no third argument to
        /// rxpopover, which leaves the choice to the script.
        /// </summary>
        private async void ShowHidePopOver()
        {
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo,
                "rxpopover",
                new object[] { containerRef, parentRef });
        }

        /// <summary>
        /// Public, so a parent holding a component reference can close the popover from code; the
        /// "hide" argument selects the mode, as "show" does in Show.
        /// </summary>
        public async Task Hide()
        {
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo,
                "rxpopover",
                new object[] { containerRef, parentRef, "hide" });
        }
        public async Task Show()
        {
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo,
                "rxpopover",
                new object[] { containerRef, parentRef, "show" });
        }
    }

}
