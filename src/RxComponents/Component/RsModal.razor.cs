/*
 * Renders a modal dialog with a title and close icon in the header, ChildContent in the body, and
 * two footers. One footer has cancel and submit buttons and the other has only submit; each footer
 * stays hidden with d-none unless IsShowFooter or IsOnlySubmitShowFooter is set. Showing and
 * hiding happen in script through CommonJSRuntime calls to AppCommon functions keyed by ID, which
 * is also the outer div's id. On first render the component registers itself with the script side
 * through a DotNetObjectReference. In scanner mode it also registers a scan box that calls back
 * into JS_ClientOnScan. Submit buttons raise OnSubmit, while the close icon and the cancel button
 * go through HideModal, which raises OnClose before hiding.
 */
using BlazorDownloadFile;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using System.Threading.Tasks;
using JalveTec.Common.AppCommon;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Services;

namespace JalveTec.RxComponents.Component
{
    public class RsModal : RsComponentBase
    {
        #pragma warning disable CA1002 // Do not expose generic lists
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


        [CascadingParameter]
        public BaseLayout MainLayout { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public bool IsShowFooter { get; set; }

        [Parameter]
        public bool IsOnlySubmitShowFooter { get; set; }

        [Parameter]
        public bool IsFullScreen { get; set; }


        [Parameter]
        public string SubmitTitle { get; set; } = "저장";

        [Parameter]
        public string CancelTitle { get; set; } = "닫기";

        [Parameter]
        public bool IsScannerMode { get; set; }

        /// <summary>
        /// Extra dialog classes, filled in by OnInitialized only when IsFullScreen is set.
        /// </summary>
        private string _Class { get; set; } = string.Empty;
        [Parameter]
        public string Class { get; set; }

        [Parameter]
        public string Class2 { get; set; }
        [Parameter]
        public string Class3 { get; set; }
        [Parameter]
        public string ConatinerClass { get; set; }

        private string _BodyClass { get; set; } = string.Empty;
        [Parameter]
        public string BodyClass { get; set; }

        [Parameter]
        public EventCallback<bool> OnSubmit { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }


        [Parameter]
        public EventCallback<string> OnBarcodeScan { get; set; }


        /// <summary>
        /// Reference handed to the script so it can call this instance's JSInvokable methods. It is
        /// created once, on first render.
        /// </summary>
        private DotNetObjectReference<RsModal> DotNet { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal fade " + ConatinerClass);
            builder.AddAttribute(2, "tabindex", "-1");
            // The script functions find the dialog by this id, so ID must stay the same between
            // render and the show or hide calls.
            builder.AddAttribute(3, "id", ID);
            // In Bootstrap, a static backdrop means a click outside the dialog does not close it.
            // Closing goes through HideModal or the script.
            builder.AddAttribute(4, "data-bs-backdrop", "static");

            builder.OpenElement(5, "div");
            // Class comes before the fullscreen classes. For example, Class "modal-lg" with
            // IsFullScreen gives "modal-dialog modal-dialog-centered modal-lg  modal-fullscreen
            // p-9".
            builder.AddAttribute(6, "class", "modal-dialog modal-dialog-centered " + Class + " " + _Class);

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "modal-content modal-rounded " + Class2);

            // header
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "modal-header border-1 p-4 " + Class3);
            builder.OpenElement(11, "h5");
            builder.AddAttribute(12, "class", "modal-title f-ns-bold");
            builder.AddContent(13, Title);
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n\r\n                \r\n\r\n                ");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "btn btn-sm btn-icon btn-active-color-primary");
            // The close icon runs HideModal, so OnClose fires here just as it does for the cancel
            // button.
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HideModal()));
            builder.AddMarkupContent(18, "<span class=\"svg-icon svg-icon-1\"><svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><rect opacity=\"0.5\" x=\"6\" y=\"17.3137\" width=\"16\" height=\"2\" rx=\"1\" transform=\"rotate(-45 6 17.3137)\" fill=\"currentColor\"></rect>\r\n                            <rect x=\"7.41422\" y=\"6\" width=\"16\" height=\"2\" rx=\"1\" transform=\"rotate(45 7.41422 6)\" fill=\"currentColor\"></rect></svg></span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(19, "\r\n\r\n            ");

            // body
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "modal-body ns-f-bolder w-f-14 scroll-y m-0 " + BodyClass);
            builder.AddContent(22, ChildContent);
            builder.CloseElement();

            builder.AddMarkupContent(23, "\r\n\r\n            ");

            // footer with cancel and submit
            builder.OpenElement(24, "div");
            // Both footers are always rendered and only hidden by class. Setting IsShowFooter and
            // IsOnlySubmitShowFooter together shows two submit buttons.
            builder.AddAttribute(25, "class", "modal-footer border-0 text-center justify-content-center  " + (!IsShowFooter ? "d-none" : "") + " ");

            builder.OpenComponent<RsButton>(26);
            builder.AddComponentParameter(27, "Class", "btn btn-light me-3");
            builder.AddComponentParameter(28, "ContainerClass", "w-auto");
            builder.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create(this, _OnCancelClick));
            builder.AddComponentParameter(30, "ShowIndicator", false);
            builder.AddComponentParameter(31, "data-kt-roles-modal-action", "cancel");
            builder.AddAttribute(32, "ChildContent", (RenderFragment)(cancelBuilder =>
            {
                cancelBuilder.AddContent(33, CancelTitle);
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(34, "\r\n                ");

            builder.OpenComponent<RsButton>(35);
            builder.AddComponentParameter(36, "Class", "btn btn-primary");
            builder.AddComponentParameter(37, "ContainerClass", "w-auto");
            // Both submit buttons share _OnSaveClick, so OnSubmit behaves the same whichever
            // footer is visible.
            builder.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create(this, _OnSaveClick));
            builder.AddAttribute(39, "ChildContent", (RenderFragment)(submitBuilder =>
            {
                submitBuilder.AddContent(40, SubmitTitle);
            }));
            builder.CloseComponent();

            builder.CloseElement();

            builder.AddMarkupContent(41, "\r\n            ");

            // footer with submit only
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "modal-footer border-0 text-center " + (!IsOnlySubmitShowFooter ? "d-none" : "") + " ");

            builder.OpenComponent<RsButton>(44);
            builder.AddComponentParameter(45, "Class", "btn btn-primary");
            builder.AddComponentParameter(46, "OnClick", EventCallback.Factory.Create(this, _OnSaveClick));
            builder.AddAttribute(47, "ChildContent", (RenderFragment)(submitOnlyBuilder =>
            {
                submitOnlyBuilder.AddContent(48, SubmitTitle);
            }));
            builder.CloseComponent();

            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            _Class = "";
            // IsFullScreen is read only here, once per instance, so changing it after
            // initialization has no effect.
            if(IsFullScreen)
            {
                _Class += " modal-fullscreen p-9" ;
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender == true)
            {
                try
                {
                    DotNet = DotNetObjectReference.Create(this);
                    // Registers the dialog id and the .NET reference with the script side. A
                    // JSDisconnectedException is ignored. Any other failure is logged with the
                    // user ID instead of being thrown.
                    await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "AppCommon.modalnit", new object[] { ID, DotNet, "" });
                    if (IsScannerMode)
                    {
                        // The "onscan" name passed here must match the JSInvokable name on
                        // JS_ClientOnScan, so renaming either one breaks scan callbacks.
                        await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "AppCommon.scanboxInit", new object[] { ID, DotNet, "onscan" });
                    }

                }
                catch (JSDisconnectedException) { }
                catch (Exception e)
                {
                    AppCommon.AppendErrorLog(e, AppDataSvc.UserID);
                }
            }
        }

        /// <summary>
        /// Sets Title from code and re-renders so the header shows the new title.
        /// </summary>
        public void DataBind(string title, string message = "")
        {
            Title = title;

            StateHasChanged();

        }
        

        /// <summary>
        /// The parameterless InvokeAsync passes default(bool), so OnSubmit handlers always receive
        /// false. The modal stays open, and the parent has to call HideModal itself.
        /// </summary>
        public async Task _OnSaveClick()
        {
            if( OnSubmit.HasDelegate)
            {
                await OnSubmit.InvokeAsync();
            }
        }

        public async void _OnCancelClick()
        {
            await Task.Delay(0);
            HideModal();
        }

        /// <summary>
        /// Asks the script to show the dialog. Failures are reported through the cascaded
        /// BaseLayout, so the modal needs that layout above it.
        /// </summary>
        public async void ShowModal()
        {
            try
            {
                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "AppCommon.showModal", new object[] { ID, "show" });
            }
            catch (Exception e)
            {
                MainLayout.ShowError(e);
            }
        }

        public async void HideModal()
        {
            // OnClose is awaited before the hide call, so its handler runs while the dialog is
            // still visible.
            if( OnClose.HasDelegate) await OnClose.InvokeAsync();
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "AppCommon.showModal", new object[] { ID, "hide" });
        }

        



        /// <summary>
        /// Called from script by the scan box. Empty or null input is ignored, and any exception
        /// from OnBarcodeScan is swallowed, so the script side never sees an error.
        /// </summary>
        [JSInvokable("onscan")]
        public async Task JS_ClientOnScan(string str)
        {
            try
            {
                await Task.Delay(0);
                if (!string.IsNullOrEmpty(str) && OnBarcodeScan.HasDelegate)
                {
                    await OnBarcodeScan.InvokeAsync(str);
                }
            }
            catch (Exception ex)
            {
                
            }
           
        }


        #pragma warning restore CA1002 // Do not expose generic lists
    }
}
