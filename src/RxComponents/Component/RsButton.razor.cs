/*
 * Renders a button whose click can show a loading indicator through JavaScript before running the
 * caller's OnClick callback. OnInitializedAsync works out the CSS class string and the button type
 * once. OnClickHandler switches the indicator on for this component's ID, waits, invokes the
 * callback, and switches the indicator off again in a finally block.
 */
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Services;

namespace JalveTec.RxComponents.Component;

public partial class RsButton : RsComponentBase
{
    [Parameter] public string Class { get; set; } = "btn";
    [Parameter] public string ContainerClass { get; set; } = "";
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object> InputAttributes { get; set; }
    [Parameter] public EventCallback OnClick { get; set; }
    [Parameter] public RsButtonTypes Type { get; set; } = RsButtonTypes.Button;
    [Parameter] public bool ShowIndicator { get; set; } = false;
    [Parameter] public bool Disabled { get; set; } = false;
    [Parameter] public int? TabIndex { get; set; }
    public string _Type { get; set; }
    public string _Class { get; set; }

    private string _indicator = "off";
    private Dictionary<string, object> Attrs = new();
    [Parameter] public RenderFragment ChildContent { get; set; }
    /// <summary>
    /// Adds data-kt-indicator="off" to the shared Attrs dictionary only when _indicator is null or
    /// empty; with its initial value "off", the dictionary is returned unchanged.
    /// </summary>
    private Dictionary<string, object> Attributes()
    {
        if (string.IsNullOrEmpty(_indicator)) Attrs.Add("data-kt-indicator", "off");
        return Attrs;
    }
    [Inject] private AppDataService AppDataSvc { get; set; } = default!;
    [Inject] private IBlazorDownloadFileService DownFileService { get; set; } = default!;
    [Inject] private NavigationManager NavManager { get; set; } = default!;
    [Inject] private CommonJSRuntime JS { get; set; } = default!;
    [Inject] private IKTTheme KTTheme { get; set; } = default!;

    private DotNetObjectReference<RsButton>? DotNet { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await Task.Delay(0);
        // For example, ID "b1" and Class "btn btn-primary" give "b1 btn btn-primary
        // overflow-hidden". This is worked out only on initialization, so a later change to Class
        // leaves _Class as it was.
        _Class = ID + " " + Class  + " overflow-hidden";
        // _Type stays null for every button type except Reset.
        if (Type == RsButtonTypes.Reset) { _Type = "reset"; }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await Task.Delay(0);
            DotNet = DotNetObjectReference.Create(this);
        }
    }

    public async Task OnClickHandler(MouseEventArgs e)
    {
        try
        {
            if (ShowIndicator)
            {
                // Whenever ShowIndicator is set, the 500 ms wait after switching the indicator on
                // delays the OnClick callback by that much.
                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsButton.indicatorOn", ID);
                await Task.Delay(500);
            }
            if (OnClick.HasDelegate) { await OnClick.InvokeAsync(); }

        }
        catch (Exception) { throw; }
        finally
        {
            // Because this runs in finally, the indicator is switched off even when OnClick
            // throws, and the exception is then rethrown to the caller.
            if (ShowIndicator) { await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsButton.indicatorOff", ID); }
        }
    }
}
