/*
 * Wraps a TelerikWindow in a dialog whose content area hosts ChildContent above a footer row of up
 * to three RsButton controls (third, cancel, save). Visibility lives in WindowIsVisible. Show,
 * Hide and Toggle change it from code, and VisibleChangedHandler applies changes the window
 * reports, optionally after a confirmation through the cascaded MainLayout. Show and Hide
 * re-render at once and raise OnShow, OnShow2 and OnHide 500 ms later on background tasks;
 * SetZIndex likewise calls script after a delay. Height strings ending in px, whether from the
 * Height parameter or from the window's HeightChanged event, are parsed and handed to SetHeight,
 * which sets ContentHeight.
 */
using System;
using System.Threading.Tasks;
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor.Components;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;
using JalveTec.RxComponents.Component;
using JalveTec.Services;
using Elvavo.RxControls.Data.Entity;

namespace JalveTec.RxComponents.Component;

public class RsWindow : RsComponentBase
{
    #region Properties
        /// <summary>
        /// Cascaded layout whose Confirm dialog VisibleChangedHandler awaits when UseClosingCheck
        /// is true, so it must be present in that case.
        /// </summary>
        [CascadingParameter] public BaseLayout MainLayout { get; set; }

        [Parameter] public RenderFragment ChildContent { get; set; }

        [Parameter] public RenderFragment FooterContent { get; set; }

        [Parameter]
        public EventCallback OnRedered { get; set; }

        [Parameter]
        public EventCallback OnShow { get; set; }

        [Parameter]
        public EventCallback OnHide { get; set; }

        /// <summary>
        /// Plain .NET handler rather than a component parameter, so it is assigned from code; Show
        /// invokes it on a thread-pool task with this window as sender and null arguments, without
        /// going through the renderer's dispatcher.
        /// </summary>
        public EventHandler<object> OnShow2 {  get; set; }

        [Parameter]
        public string MinHeight { get; set; }

        [Parameter]
        public string MaxHeight { get; set; }

        [Parameter]
        public string MaxWidth { get; set; }

        [Parameter]
        public EventCallback OnSave { get; set; }

        [Parameter]
        public EventCallback OnCancel { get; set; }

        [Parameter]
        public EventCallback OnThirdBtn { get; set; }

        [Parameter]
        public bool UseMinimize { get; set; } = false;

        [Parameter]
        public bool UseMaximize { get; set; } = false;
        [Parameter]
        public bool UseClose { get; set; } = false;
        /// <summary>
        /// Values above zero make Show apply this z-index through SetZIndex; zero or less leaves
        /// the z-index untouched.
        /// </summary>
        [Parameter]
        public int ZIndex { get; set; } = 0;

        [Parameter]
        public bool IsModal { get; set; } = true;
        /// <summary>
        /// Show clears this when Height is not given in px, which hides the footer buttons through
        /// d-none.
        /// </summary>
        [Parameter]
        public bool IsShowButtons { get; set; } = true;
        [Parameter]
        public string Height { get; set; } = "500px";
        [Parameter]
        public string Width { get; set; } = "80%";
        [Parameter]
        public string MinWidth { get; set; } = "400px";

        /// <summary>
        /// When true, a visibility change reported by the window is applied only after the user
        /// confirms it.
        /// </summary>
        [Parameter]
        public bool UseClosingCheck { get; set; } = false;

        [Parameter]
        public bool IsUseSaveIndicator { get; set; } = true;
        [Parameter]
        public string OnSaveTitle { get; set; } = "저장";

        [Parameter]
        public string OnCancelTitle { get; set; } = "취소";

        [Parameter]
        public string OnThirdTitle { get; set; } = "";

        [Parameter]
        public string OnThirdTBtnClass { get; set; } = "";

        [Parameter]
        public bool IsShowSaveBtn { get; set; } = true;

        [Parameter]
        public bool IsShowCancelBtn { get; set; } = true;

        [Parameter]
        public bool IsShowThirdBtn { get; set; } = false;
        [Parameter]
        public bool Resizable { get; set; } = true;
        [Parameter]
        public bool Draggable { get; set; } = true;
        /// <summary>
        /// A non-zero value replaces the computed ContentHeight in SetHeight.
        /// </summary>
        [Parameter]
        public int CustContentHeight { get; set; } = 0;

        /// <summary>
        /// Random short id generated when the instance is created; it becomes the window's CSS
        /// class at render.
        /// </summary>
        public string UID { get; set; } = shortid.ShortId.Generate();
        /// <summary>
        /// Drives the window's Visible parameter; a change takes effect at the next render.
        /// </summary>
        private bool WindowIsVisible { get; set; } = false;
        /// <summary>
        /// Footer-adjusted height in pixels, set by SetHeight.
        /// </summary>
        private int ContentHeight { get; set; } = 0;
        /// <summary>
        /// Last raw height string from HeightChanged, rendered into a hidden span in the footer.
        /// </summary>
        private string _BodyHeight { get; set; }


        [Inject] AppDataService AppDataSvc { get; set; } = null;
        [Inject] private IBlazorDownloadFileService DownFileService { get; set; } = null;
        [Inject] NavigationManager NavManager { get; set; } = null;
        [Inject] CommonJSRuntime JS { get; set; } = null;

        [Inject] IKTTheme KTTheme { get; set; } = null;
        /// <summary>
        /// Filled by the reference capture at the end of BuildRenderTree once the TelerikWindow has
        /// rendered.
        /// </summary>
        public TelerikWindow TWindow { get; set; }


    #endregion

    #region Rendering
    /// <summary>
    /// Sequence numbers are fixed per call site so the renderer can diff frames, and each
    /// conditional branch keeps its own numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikWindow>(0);
        builder.AddComponentParameter(1, "Visible", WindowIsVisible);
        builder.AddComponentParameter(2, "Class", UID);
        builder.AddComponentParameter(3, "Centered", true);
        builder.AddComponentParameter(4, "Draggable", Draggable);
        builder.AddComponentParameter(5, "Resizable", Resizable);
        // Closes and resizes made in the window itself come back through these callbacks instead
        // of by two-way binding of Visible and Height.
        builder.AddComponentParameter(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, VisibleChangedHandler));
        builder.AddComponentParameter(7, "HeightChanged", EventCallback.Factory.Create<string>(this, OnHeightChange));
        builder.AddComponentParameter(8, "MinWidth", MinWidth);
        builder.AddComponentParameter(9, "MinHeight", MinHeight);
        builder.AddComponentParameter(10, "MaxWidth", MaxWidth);
        builder.AddComponentParameter(11, "MaxHeight", MaxHeight);
        builder.AddComponentParameter(12, "Modal", IsModal);
        builder.AddComponentParameter(13, "Height", Height);
        builder.AddComponentParameter(14, "Width", Width);

        // When none of UseMinimize, UseMaximize and UseClose is set, the fragment further down
        // takes this one's place and gives the window a Close action.
        builder.AddAttribute(15, "WindowActions", (RenderFragment)(actions =>
        {
            if (UseMinimize)
            {
                actions.OpenComponent<WindowAction>(16);
                actions.AddComponentParameter(17, "Name", "Minimize");
                actions.CloseComponent();
            }
            if (UseMaximize)
            {
                actions.OpenComponent<WindowAction>(18);
                actions.AddComponentParameter(19, "Name", "Maximize");
                actions.CloseComponent();
            }
            if (UseClose)
            {
                actions.OpenComponent<WindowAction>(20);
                actions.AddComponentParameter(21, "Name", "Close");
                actions.CloseComponent();
            }
        }));

        // Title is not declared in this class and so comes from the base class.
        builder.AddAttribute(22, "WindowTitle", (RenderFragment)(title => title.AddContent(23, Title)));

        builder.AddAttribute(24, "WindowContent", (RenderFragment)(content =>
        {
            // Flex column in which the body div takes full height and scrolls its own overflow,
            // with the footer div after it.
            content.OpenElement(25, "div");
            content.AddAttribute(26, "class", "h-100 overflow-hidden rounded");
            content.AddAttribute(27, "style", "display:flex;flex-flow: column;");

            content.OpenElement(28, "div");
            content.AddAttribute(29, "class");
            content.AddAttribute(30, "style", "flex: 0 1 auto;height:100%;overflow:auto");
            content.AddContent(31, ChildContent);
            content.CloseElement();

            content.AddMarkupContent(32, "\r\n            ");

            content.OpenElement(33, "div");
            content.AddAttribute(34, "class");
            content.OpenElement(35, "div");
            content.AddAttribute(36, "class", "rswindow-tool-bar-container modal-footer py-2 pe-5");
            content.OpenElement(37, "div");
            // With IsShowButtons false the row gets d-none, so the buttons stay in the render tree
            // but are hidden.
            content.AddAttribute(38, "class", "d-flex justify-content-end " + (IsShowButtons ? "" : " d-none") + " ");

            if (IsShowThirdBtn)
            {
                // Only the exact value "btn-danger" gives the danger style; any other value,
                // including the empty default, falls back to btn-secondary.
                var thirdClass = OnThirdTBtnClass == "btn-danger"
                    ? "btn btn-sm w-125px me-5 btn-danger"
                    : "btn btn-sm w-125px me-5 btn-secondary";

                content.OpenComponent<RsButton>(39);
                content.AddComponentParameter(40, "Class", thirdClass);
                content.AddComponentParameter(41, "OnClick", EventCallback.Factory.Create(this, OnThirdClick));
                content.AddAttribute(42, "ChildContent", (RenderFragment)(btn => btn.AddContent(43, OnThirdTitle)));
                content.CloseComponent();
            }

            if (IsShowCancelBtn)
            {
                // Cancel never shows a busy indicator, whereas Save follows IsUseSaveIndicator.
                content.OpenComponent<RsButton>(49);
                content.AddComponentParameter(50, "Class", "btn btn-sm w-125px me-5 btn-secondary");
                content.AddComponentParameter(51, "ShowIndicator", false);
                content.AddComponentParameter(52, "OnClick", EventCallback.Factory.Create(this, OnCancelClick));
                content.AddAttribute(53, "ChildContent", (RenderFragment)(btn => btn.AddContent(54, OnCancelTitle)));
                content.CloseComponent();
            }

            // Hidden span that carries the latest window height into the render output.
            content.OpenElement(55, "span");
            content.AddAttribute(56, "class", "d-none");
            content.AddContent(57, _BodyHeight);
            content.CloseElement();

            if (IsShowSaveBtn)
            {
                content.OpenComponent<RsButton>(58);
                content.AddComponentParameter(59, "Class", "btn btn-sm w-125px me-5 btn-dark");
                content.AddComponentParameter(60, "OnClick", EventCallback.Factory.Create(this, OnSaveClick));
                content.AddComponentParameter(61, "ShowIndicator", IsUseSaveIndicator);
                content.AddAttribute(62, "ChildContent", (RenderFragment)(btn => btn.AddContent(63, OnSaveTitle)));
                content.CloseComponent();
            }

            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
        }));

        if (!UseMinimize && !UseMaximize && !UseClose)
        {
            builder.AddAttribute(64, "WindowActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<WindowAction>(65);
                actions.AddComponentParameter(66, "Name", "Close");
                actions.CloseComponent();
            }));
        }

        // Keeps TWindow pointing at the rendered TelerikWindow instance.
        builder.AddComponentReferenceCapture(67, value => TWindow = (TelerikWindow)value);
        builder.CloseComponent();
    }
    #endregion

    #region 이벤트 처리
    protected override void OnInitialized()
    {
    }

    void OnVisibleChanged(bool currVisible)
    {

    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // OnRedered fires once, after the first render only.
            if(OnRedered.HasDelegate) await OnRedered.InvokeAsync();
        }
         
    }
    #endregion

    #region Fuctions
    /// <summary>
    /// Must run on the renderer's dispatcher because it calls StateHasChanged directly. For "500px"
    /// the Substring drops the last two characters, Convert.ToInt32 gives 500 and SetHeight stores
    /// 358; a non-numeric prefix makes Convert throw before the window is shown.
    /// </summary>
    public void Show()
    {
        if (Height.Right(2).ToLower() == "px")
        {
            int currHeight = Convert.ToInt32(Height.Substring(0, Height.Length - 2));
            SetHeight(currHeight);
        }
        else
        {
            // A height that does not end in px, such as "80%", hides the footer buttons and leaves
            // ContentHeight as it was.
            IsShowButtons = false;
        }
        WindowIsVisible = true;


        this.StateHasChanged();

        if (OnShow.HasDelegate)
        {
            // OnShow runs on the renderer's dispatcher after a 500 ms delay, so the window has time
            // to appear before the callback runs. Exceptions from it go to the discarded task and
            // are not seen by the caller.
            Task.Run(async () =>
            {
                await Task.Delay(500);
                await InvokeAsync(() => OnShow.InvokeAsync());
            });
        }

        if (OnShow2 != null)
        {
            Task.Run(async () =>
            {
                await Task.Delay(500);
                OnShow2?.Invoke(this, null);
            });
        }

        // Only positive values are applied, and only after the delay inside SetZIndex.
        if (ZIndex > 0)
        {
            SetZIndex(ZIndex);
        }
    }
    /// <summary>
    /// Re-renders immediately, so like Show it must be called on the renderer's dispatcher.
    /// </summary>
    public void Hide()
    {
        WindowIsVisible = false;
        this.StateHasChanged();

        if (OnHide.HasDelegate)
        {
            // Like OnShow, OnHide is raised 500 ms later on the renderer's dispatcher, after the
            // window has already been re-rendered as hidden; a window shown again meanwhile is not
            // told of the earlier hide.
            Task.Run(async () =>
            {
                await Task.Delay(500);
                await InvokeAsync(() => WindowIsVisible ? Task.CompletedTask : OnHide.InvokeAsync());
            });
        }
    }
    /// <summary>
    /// Example: height 500 with CustContentHeight 0 gives 500 - 142 = 358; with CustContentHeight
    /// 300 the result is 300 whatever the height.
    /// </summary>
    private void SetHeight(int height)
    {
        if (this.CustContentHeight == 0)
            this.ContentHeight = height - 142;  //142px은 Footer=toolbar container + border
        else
            this.ContentHeight = this.CustContentHeight;
    }

    /// <summary>
    /// Flips the flag without requesting a render, so the window changes only when this component
    /// next re-renders.
    /// </summary>
    public void Toggle()
    {
        WindowIsVisible = !WindowIsVisible;
    }
    /// <summary>
    /// Save, Cancel and the third button share one rule: when a handler is bound, the handler
    /// decides and the window stays open; otherwise the click hides the window.
    /// </summary>
    async Task OnSaveClick()
    {
        if (OnSave.HasDelegate)
        {
            await OnSave.InvokeAsync();
        }
        else
        {
            this.Hide();
        }
    }
    async Task OnCancelClick()
    {
        if (OnCancel.HasDelegate)
        {
            await OnCancel.InvokeAsync();
        }
        else
        {
            this.Hide();
        }
    }

    private async Task OnThirdClick()
    {
        if (OnThirdBtn.HasDelegate)
        {
            await OnThirdBtn.InvokeAsync();
        }
        else
        {
            this.Hide();
        }

    }
    /// <summary>
    /// Receives visibility requests from the window, such as its Close action. With
    /// UseClosingCheck, a declined confirmation leaves WindowIsVisible unchanged, so for a close
    /// request Hide is skipped and the re-render keeps the window open.
    /// </summary>
    public async Task VisibleChangedHandler(bool visible)
    {

        if (UseClosingCheck)
        {
            var res = await MainLayout.Confirm(SweetAlertIcons.Question, "창을 닫으시겠습니까?");

            if (res == SweetAlertResult.Confirmed)
            {
                WindowIsVisible = visible;
            }
        }
        else
        {
            WindowIsVisible = visible;
        }
        // The window's own close action hides it like Hide, so OnHide is raised too.
        if (!visible && !WindowIsVisible) Hide();
        // Re-renders through the dispatcher so the window matches WindowIsVisible after the
        // awaited confirmation.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Decimal parsing accepts fractional sizes: "512.5px" yields 512.5, which is cast to 512
    /// before SetHeight. Heights in other units update only _BodyHeight.
    /// </summary>
    private void OnHeightChange(string height)
    {
        _BodyHeight = height;

        if (height.Right(2).ToLower() == "px")
        {
            decimal currHeight = Convert.ToDecimal(height.Substring(0, height.Length - 2));
            SetHeight((int)currHeight);
        }
    }

    /// <summary>
    /// Returns before the script call is made, and failures inside the task are not reported to the
    /// caller.
    /// </summary>
    public void SetZIndex(int index)
    {
        // The 500 ms delay gives the window element, found by its UID class, time to render before
        // script sets its z-index.
        Task.Run(async () =>
        {
            await Task.Delay(500);
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "AppCommon.rswndZindex", this.UID, index);
        });
    }
    #endregion
}
