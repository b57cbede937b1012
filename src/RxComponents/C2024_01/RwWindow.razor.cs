/*
 * A Blazor window component that builds its markup by hand: an optional overlay, plus a window
 * with a header (title and close button), a tool strip and a scrollable content area. Hiding and
 * showing only toggle a "d-none" class, so the child content stays in the render tree while the
 * window is hidden. After the first render it asks script to center the element and passes a .NET
 * object reference, so script can call HandleEscKey. Open pushes the stored size to script, shows
 * the window and raises OnOpen. Close, the header button and the ESC path all use _CloseWindow,
 * which hides the window, re-renders and raises OnClose with the element id.
 */
using System;
using System.Threading.Tasks;

using BlazorDownloadFile;


using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using shortid;


using Telerik.Blazor.Components;

using Telerik.DataSource;
using Telerik.DataSource.Extensions;

using JalveTec.Common.Services;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Services;

namespace JalveTec.RxComponents.C2024_01
{
    public class RwWindow : BaseComponent
    {
        [Parameter]
        public double Top { get; set; } = 50;

        [Parameter]
        public double Left { get; set; } = 50;


        [Parameter]
        public int Width { get; set; } = 300;
        [Parameter]
        public int Height { get; set; } = 200;

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public RenderFragment ToolContent { get; set; }

        [Parameter]
        public bool Overlay { get; set; } = true;

        [Parameter]
        public bool UseEscKey { get; set; } = true;

        [Parameter]
        public string Title { get; set; }
        [Parameter]
        public string Id { get; set; }
        [Parameter]
        public string CssClass { get; set; }
        [Parameter]
        public bool StartOpen { get; set; } = false;

        [Parameter]
        public bool UseCarbon { get; set; } = false;
        [Parameter]
        public EventCallback<string> OnOpen { get; set; }

        [Parameter]
        public EventCallback<string> OnClose { get; set; }

        [Inject]
        private AppDataService AppDataSvc { get; set; } = null;

        [Inject]
        private IBlazorDownloadFileService DownFileService { get; set; } = null;

        [Inject]
        private NavigationManager NavManager { get; set; } = null;

        [Inject]
        private CommonJSRuntime JS { get; set; } = null;

        [Inject]
        private IKTTheme KTTheme { get; set; } = null;

        /// <summary>
        /// Generated once per instance. It serves as the window id, the overlay id (with "_overlay"
        /// appended), the argument sent to every script call and the value passed to OnOpen and
        /// OnClose.
        /// </summary>
        string _id = $"rw-window-{ShortId.Generate()}";


        string WindowStyle => $"width:{Width}px;height:{Height}px";

        /// <summary>
        /// Both helpers return "d-none" while hidden, so visibility depends on that CSS class. The
        /// overlay and window elements are emitted either way.
        /// </summary>
        string GetWindowClasses() => !isVisible ? "d-none" : "";
        string GetOverlayClasses() => !isVisible ? "d-none" : "";

        int _ZIndexWindow { get; set; }
        int _ZIndexOverlay { get; set; }

        /// <summary>
        /// Last known size. OnBaseParametersSetAsync compares against it to detect changes, and the
        /// parameterless WindowResize sends it to script.
        /// </summary>
        int _Width { get; set; }
        int _Height { get; set; }
        bool isPositioned = false;

        bool isVisible = false;



        /// <summary>
        /// Becomes true only inside the first-render block. Until then the parameterless
        /// WindowResize does nothing, so an Open before the first render skips the resize call.
        /// </summary>
        bool _isRendering = false;

        ElementReference windowRef;

        /// <summary>
        /// The overlay uses sequence numbers 0–2 and the window starts at 3, so the numbers stay
        /// fixed whether or not Overlay emits the first block.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Overlay)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "id", _id + "_overlay");
                builder.AddAttribute(2, "class", "rw-window-overlay " + GetOverlayClasses());
                builder.CloseElement();
            }

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "id", _id);
            // CssClass is concatenated as is; a null value just leaves an extra space in the class
            // list.
            builder.AddAttribute(5, "class", "rw-window " + GetWindowClasses() + " " + CssClass + " rw-window-slide-down");
            builder.AddAttribute(6, "style", "z-index:10000;");
            builder.AddAttribute(7, "data-width", Width);
            builder.AddAttribute(8, "data-height", Height);
            builder.AddAttribute(9, "data-rw-useesc", UseEscKey.ToString());
            builder.AddElementReferenceCapture(10, value => windowRef = value);

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "dock-vpanel");

            // Defaults for the dark header. UseCarbon swaps in a white, bordered header and a
            // larger grey close icon.
            string headerClass = "";
            string closeIconClass = "text-light w-f-12";
            if (UseCarbon)
            {
                headerClass = "bg-white text-dark fw-bold ps-7 h-50px border-bottom border-2";
                closeIconClass = "text-gray-600 w-f-18";
            }

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "dock-top");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "rw-window-header " + headerClass);
            builder.AddAttribute(17, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, StartDrag));

            builder.OpenElement(18, "span");
            builder.AddContent(19, Title);
            builder.CloseElement();
            builder.AddMarkupContent(20, "\r\n                ");

            builder.OpenElement(21, "button");
            // The button goes through _CloseWindow, so clicking it when the window is already
            // hidden raises nothing.
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _CloseWindow));
            builder.OpenElement(23, "i");
            builder.AddAttribute(24, "class", "fa-solid fa-xmark " + closeIconClass);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(25, "\r\n            ");

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "d-flex");
            builder.AddContent(28, ToolContent);
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(29, "\r\n        ");

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "dock-content rw-window-content bg-light rx-scroll rx-scroll-hover-x rx-scroll-hover-y");
            builder.AddContent(32, ChildContent);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void StartDrag(MouseEventArgs e)
        {
        }
        /// <summary>
        /// Centering runs once, on the first render and only if the window is not yet positioned.
        /// isPositioned is set before the optional Open, so later size changes in parameters are
        /// forwarded to script.
        /// </summary>
        protected override async Task OnBaseAfterRenderAsync(bool firstRender)
        {
            await base.OnBaseAfterRenderAsync(firstRender);
            if (firstRender && !isPositioned)
            {
                _isRendering = true;

                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo,
                                            "centerElementById", _id ?? "",
                                            DotNetObjectReference.Create(this));
                isPositioned = true;

                if (StartOpen) Open();

            }
        }


        /// <summary>
        /// Example: the window is positioned at 300x200 and the parent passes Width 400. Since 400
        /// != 300, WindowResize(400, 200) runs, then 400/200 are stored. Before positioning, new
        /// sizes are only recorded.
        /// </summary>
        protected override async Task OnBaseParametersSetAsync()
        {
            await base.OnBaseParametersSetAsync();


            if (isPositioned && (Width != _Width || Height != _Height))
            {
                await Task.Delay(0);
                WindowResize(Width, Height);
            }

            _Width = Width;
            _Height = Height;

        }

        /// <summary>
        /// Public resize whose caller cannot await it. A null argument leaves that dimension
        /// unchanged here, but the nullable value is still passed to script as given.
        /// </summary>
        public async void WindowResize(int? width, int? height)
        {

            if (width.HasValue) { _Width = Width = width.Value; }
            if (height.HasValue) {_Height = Height = height.Value; }

            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rwwindowResize", _id ?? "", width, height);

            isPositioned = true;
        }
        /// <summary>
        /// Unlike the public overload, this calls InvokeVoidAsync directly without the login info,
        /// and only once the first render has happened.
        /// </summary>
        async Task WindowResize()
        {
            if (_isRendering)
            {
                await JS.InvokeVoidAsync("rwwindowResize", _id ?? "", _Width, _Height);
                isPositioned = true;               
            }

        }


        /// <summary>
        /// Reached from script through the reference handed to centerElementById. It closes the
        /// window only when UseEscKey is true.
        /// </summary>
        [JSInvokable]
        public void HandleEscKey()
        {
            if (UseEscKey)
            {
                Console.WriteLine("Window closed by ESC");
                _CloseWindow();
            }
        }

        /// <summary>
        /// The guard makes repeated closes no-ops, so OnClose fires at most once per visible
        /// period.
        /// </summary>
        async void _CloseWindow()
        {
            if (!isVisible)
                return;

            isVisible = false;
           
            // InvokeAsync routes the re-render through the component's dispatcher, since this can
            // be entered from a script callback.
            await InvokeAsync(StateHasChanged); // Force immediate re-render

            await OnClose.InvokeAsync(_id);
        }        
       
        /// <summary>
        /// The size is sent before isVisible flips, so the window is resized before "d-none" is
        /// removed.
        /// </summary>
        public async void Open()
        {           
            await WindowResize();
            
            isVisible = true;
           
            await InvokeAsync(StateHasChanged);
            await OnOpen.InvokeAsync(_id);
            
        }

        /// <summary>
        /// StartOpen is cleared before closing. It is only read on the first render, so clearing it
        /// has no effect on later renders.
        /// </summary>
        public void Close()
        {

            if (StartOpen)
                StartOpen = false;

            _CloseWindow();
        }


    }
}
