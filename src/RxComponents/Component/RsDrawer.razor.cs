/*
 * Renders a side drawer as a card with a title header, an optional close button, a scrolling body
 * for ChildContent and an optional footer for FooterContent. The root div carries the element ID
 * and the data-kt-drawer settings, including overlay and a breakpoint width string chosen from
 * DrSize. After the first render, a background task waits briefly and passes the ID and a .NET
 * object reference to AppCommon.drawerInit. Toggle, Show and Hide then drive the drawer through JS
 * calls keyed by that same ID. The close button routes through Hide, so OnClose runs before the
 * drawer is hidden.
 */
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using JalveTec.Common.Services;
using JalveTec.RxComponents._keenthemes;
using JalveTec.RsComponent;
using JalveTec.Services;

namespace JalveTec.RxComponents.Component
{
    public class RsDrawer : RsComponentBase
    {
        [Parameter]
        public bool IsOverlay { get; set; } = true;

        [Parameter]
        public bool IsShowCloseButton { get; set; } = true;

        [Parameter]
        public bool IsShowFooter { get; set; } = true;

        [Parameter]
        public RsDrawerSize DrSize { get; set; } = RsDrawerSize.Lg;

        [Inject]
        AppDataService AppDataSvc { get; set; } = null;

        [Inject]
        IBlazorDownloadFileService DownFileService { get; set; } = null;

        [Inject]
        NavigationManager NavManager { get; set; } = null;

        [Inject]
        CommonJSRuntime JS { get; set; } = null;

        [CascadingParameter]
        public BaseLayout MainLayout { get; set; }

        [Inject]
        IKTTheme KTTheme { get; set; } = null;

        #region //External Parameters

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object> Attributes { get; set; }


        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public RenderFragment FooterContent { get; set; }



        [Parameter]
        public bool IsFullScreen { get; set; } = false;

        [Parameter]
        public bool IsScannerMode { get; set; } = false;

        [Parameter]
        public string Class { get; set; }

        [Parameter]
        public string Class2 { get; set; }

        [Parameter]
        public string ConatinerClass { get; set; }

        [Parameter]
        public string BodyClass { get; set; }



        /// <summary>
        /// Gives the drawer width as an object-literal string keyed by breakpoint, emitted as
        /// data-kt-drawer-width. For Md it is full width by default and 900px at the lg and xl
        /// breakpoints. Any size other than Lg, Md or Sm yields an empty string.
        /// </summary>
        public string Width
        {
            get
            {
                if (DrSize == RsDrawerSize.Lg)
                {
                    return @"{ default: '100%',  'xl' : '1200px' }";
                }
                else if (DrSize == RsDrawerSize.Md)
                {
                    return @"{ default: '100%', 'lg' : '900px', 'xl' : '900px'  }";
                }
                else if (DrSize == RsDrawerSize.Sm)
                {
                    return @"{ default: '100%', 'xs': '100%', 'sm' : '600px'  }";
                }
                else
                    return "";
            }
        }


        [Parameter]
        public string MinWidth { get; set; }

        [Parameter]
        public string MaxWidth { get; set; }


        string _Class = string.Empty;

        string _BodyClass = string.Empty;



        [Parameter]
        public EventCallback<bool> OnSubmit { get; set; }

        [Parameter]
        public EventCallback<string> OnClose { get; set; }


        [Parameter]
        public EventCallback<string> OnBarcodeScan { get; set; }

        #endregion

        public string SubmitTitle { get; set; } = "저장";

        public string CancelTitle { get; set; } = "닫기";



        /// <summary>
        /// Set on the background task after first render and passed to drawerInit; it stays null
        /// until that call is made.
        /// </summary>
        private DotNetObjectReference<RsDrawer> DotNet { get; set; }

        /// <summary>
        /// The sequence numbers are fixed literals, and the conditional close button and footer
        /// keep their own numbers, so the diff stays stable when IsShowCloseButton or IsShowFooter
        /// changes.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", ID);
            builder.AddAttribute(2, "class", "bg-white");
            // Captured attributes are added after id and class, and Blazor keeps the last value
            // for a repeated name. A caller's class or id therefore replaces the defaults, while
            // the data-kt-drawer attributes added after this line win over captured ones.
            builder.AddMultipleAttributes(3, Attributes);
            builder.AddAttribute(4, "data-kt-drawer", "true");
            builder.AddAttribute(5, "data-kt-drawer-activate", "true");
            builder.AddAttribute(6, "data-kt-drawer-overlay", IsOverlay ? "true" : "false");
            builder.AddAttribute(7, "data-kt-drawer-width", Width);

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "card rounded-0 w-100");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "card-header pe-5");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "card-title");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "d-flex justify-content-center flex-column me-3");
            builder.OpenElement(16, "a");
            builder.AddAttribute(17, "href", "#");
            builder.AddAttribute(18, "class", "fs-4 fw-bold text-gray-900 text-hover-primary me-1 lh-1");
            builder.AddAttribute(19, "_msttexthash", "36246977");
            builder.AddAttribute(20, "_msthash", "484");
            builder.AddContent(21, Title);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "card-toolbar");
            if (IsShowCloseButton)
            {
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "btn btn-sm btn-icon btn-active-light-primary");
                // Clicking the close button calls _Close, which tags the close as coming from the
                // user.
                builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _Close));
                builder.AddMarkupContent(28, "<span class=\"svg-icon svg-icon-2\"><svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><rect opacity=\"0.5\" x=\"6\" y=\"17.3137\" width=\"16\" height=\"2\" rx=\"1\" transform=\"rotate(-45 6 17.3137)\" fill=\"currentColor\"></rect>\r\n                                <rect x=\"7.41422\" y=\"6\" width=\"16\" height=\"2\" rx=\"1\" transform=\"rotate(45 7.41422 6)\" fill=\"currentColor\"></rect></svg></span>");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "card-body rs-drawer-contents hover-scroll-overlay-y");
            builder.AddContent(32, ChildContent);
            builder.CloseElement();

            // When IsShowFooter is false, no footer element is rendered at all, so FooterContent
            // is ignored.
            if (IsShowFooter)
            {
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "card-footer py-5");
                builder.AddContent(35, FooterContent);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        #region Life Cycle...

        protected override void OnInitialized()
        {
            _Class = "";
            if (IsFullScreen)
            {
                _Class += " ";
            }

        }

        /// <summary>
        /// The drawer is set up in JS only on the first render, so a later re-render does not run
        /// drawerInit again.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await Task.Delay(0);

                // The 500 ms wait runs in a discarded task, so OnAfterRenderAsync returns at once.
                // Any exception from the JS call is caught inside the task and goes no further.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await Task.Delay(500);
                        DotNet = DotNetObjectReference.Create(this);
                        await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "AppCommon.drawerInit", ID, DotNet, "");

                    }
                    catch (Exception ex)
                    {

                    }
                });
            }



        }
        #endregion


        /// <summary>
        /// Toggle, Show and Hide address the drawer by ID, so they act on the element rendered with
        /// that ID. They should be called after drawerInit has run.
        /// </summary>
        public async void Toggle()
        {
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "AppCommon.toggleDrawer", ID, "toggle");
        }

        public async void Show()
        {
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "AppCommon.showDrawer", ID, "show");
        }

        /// <summary>
        /// OnClose is awaited before the hide call, so a handler sees the drawer while it is still
        /// open. The arg passed to it is empty for a programmatic Hide and "USER-CLOSE" for the
        /// close button.
        /// </summary>
        public async void Hide(string arg = "")
        {
            if (OnClose.HasDelegate)
                await OnClose.InvokeAsync(arg);

            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "AppCommon.hideDrawer", ID, "hide");
        }



        /// <summary>
        /// The fixed "USER-CLOSE" argument lets OnClose handlers tell a button close apart from a
        /// Hide() call made in code.
        /// </summary>
        private void _Close()
        {
            Hide("USER-CLOSE");
        }
    }
}
