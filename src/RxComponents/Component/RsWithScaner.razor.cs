/*
 * Renders a scanner-input overlay: a container with d-none, a label, and a textarea whose id is
 * the component's ID and whose text is bound to Value on change. Scanning is driven from script.
 * Start registers the trigger key and passes ID plus a DotNetObjectReference so that script can
 * call Change_Value, which raises OnScanned with the scanned text. The reference is created after
 * the first render, so Start should come after it; Stop and Dispose end script support, and
 * DataUpdate hands the current text to ItemSource at Path.
 */
using System;
using System.Threading.Tasks;
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Telerik.Blazor.Components;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;
using JalveTec.RxComponents.Component;
using JalveTec.Services;
using Elvavo.RxControls.Data.Entity;


namespace JalveTec.RxComponents.Component;

public class RsWithScaner : RsComponentBase, IDisposable
{
#region Properties
    [Inject] AppDataService AppDataSvc { get; set; } = null;
    [Inject] private IBlazorDownloadFileService DownFileService { get; set; } = null;
    [Inject] NavigationManager NavManager { get; set; } = null;
    [Inject] CommonJSRuntime JS { get; set; } = null;
    [Inject] IKTTheme KTTheme { get; set; } = null;
    
    [CascadingParameter] public BaseLayout MainLayout { get; set; }

    [Parameter] public RsTextBoxTypes Type { get; set; }

    [Parameter] public bool ReadOnly { get; set; }

    [Parameter] public string Path { get; set; }

    [Parameter] public bool Enabled { get; set; }

    [Parameter] public EventCallback<RsTextBoxArgs> OnScanned { get; set; }

    [Parameter] public Action<RsTextBoxArgs> OnScanned2 { get; set; }

    [Parameter] public int DebounceDelay { get; set; }
    [Parameter] public string ContainerClass { get; set; } = "mb-8";
    [Parameter] public string Class { get; set; }
    [Parameter] public string TriggerKey { get; set; } = "Enter";
    /// <summary>
    /// Key name and key code are passed together to scanerSupportInit by Start; the defaults are
    /// Enter and 13.
    /// </summary>
    [Parameter] public int TriggerKeyCode { get; set; } = 13;
    [Parameter] public object Tag { get; set; } //추가정보를 담을 수 있는 Object

    /// <summary>
    /// Target object for DataUpdate; when it is null, DataUpdate skips the write but still
    /// re-renders.
    /// </summary>
    [Parameter] public object ItemSource { get; set; } = new();

    [Parameter] public string Placeholder { get; set; }

    /// <summary>
    /// Base CSS classes; OnInitialized appends the required marker and Class once, so later changes
    /// to Class or IsRequired are not reflected.
    /// </summary>
    private string _Class { get; set; } = "form-control w-f-14 f-ns-normal ";

    /// <summary>
    /// The setter only stores the text; it neither re-renders nor writes to ItemSource.
    /// </summary>
    [Parameter]
    public string Value
    {
        get { return _Value; }
        set { _Value = value; }
    }
    protected override void OnInitialized()
    {
        base.OnInitialized();

        if (this.IsRequired)
        {
            _Class += " rs-isrequired";
        }
        // Example: IsRequired true and Class "x" give "form-control w-f-14 f-ns-normal
        // rs-isrequired x"; a null Class only adds a trailing space.
        _Class = _Class + " " + this.Class;

    }

    private string _Value = "";
    private DotNetObjectReference<RsWithScaner> _refer = null;
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await Task.Delay(0);

            // Created once, on the first render; before that _refer is null, which Start would
            // pass to script and which Dispose checks to decide whether to call Stop.
            _refer = DotNetObjectReference.Create(this);
        }
    }

    #endregion

    #region Rendering
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "rswithscanner_container_" + ID);
        builder.AddAttribute(2, "class", "absolute-center bg-light p-3 rounded d-none");
        builder.AddAttribute(3, "style", "z-index:10;");

        builder.OpenElement(4, "label");
        builder.AddAttribute(5, "for", ID);
        builder.AddAttribute(6, "class", "form-label");
        builder.AddContent(7, "Scanner Mode");
        builder.CloseElement();

        builder.AddMarkupContent(8, "\r\n    ");

        builder.OpenElement(9, "textarea");
        builder.AddAttribute(10, "id", ID);
        builder.AddAttribute(11, "name", ID);
        builder.AddAttribute(12, "class", "w-250px w-fs-12 " + _Class);
        builder.AddAttribute(13, "autocomplete", "off");
        builder.AddAttribute(14, "readonly", ReadOnly);
        builder.AddAttribute(15, "placeholder", Placeholder);
        builder.AddAttribute(16, "value", BindConverter.FormatValue(Value));
        // CreateBinder assigns the textarea text to Value on the change event, and
        // SetUpdatesAttributeName marks value as the attribute that event updates.
        builder.AddAttribute(17, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Value = value, Value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(18, "\r\n\r\n");
        builder.AddMarkupContent(19, "<style>\r\n    .absolute-center {\r\n        position: absolute;\r\n        top: 15%;\r\n        left: 50%;\r\n        transform: translate(-50%, -50%);\r\n        z-index:1;\r\n    }\r\n</style>");
    }
    #endregion

    #region Fuctions
    protected override bool ShouldRender()
    {
        return base.ShouldRender();
    }
    public void DataUpdate()
    {
        try
        {
            if (ItemSource == null) return;

            // SetPropValue on ItemSource is given Path and the current text.
            ItemSource.SetPropValue(this.Path, this._Value);
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            // Runs even after the early return for a null ItemSource or when an exception is
            // rethrown.
            this.StateHasChanged();

        }
    }

    /// <summary>
    /// Called from script under the name nameof(Change_Value) that Start registers; it forwards the
    /// text to OnScanned as RsTextBoxArgs.Text.
    /// </summary>
    [JSInvokable]
    public async void Change_Value(string val)
    {
        try
        {
            if (OnScanned.HasDelegate)
            {
                await OnScanned.InvokeAsync(new RsTextBoxArgs() { Text = val });
            }

        }
        catch (Exception e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Stops script support only if the first render created the object reference.
    /// </summary>
    async void IDisposable.Dispose()
    {
        if (_refer != null) await Stop();
    }

    /// <summary>
    /// Stop, then Start, so reconnecting takes at least the 800 ms delay inside Start.
    /// </summary>
    public async Task ReConnect()
    {
        await this.Stop();
        await this.Start();
    }

    public async Task Start()
    {
        try
        {
            // Waits 800 ms, then sets up the trigger key before attaching this instance's ID and
            // callback.
            await Task.Delay(800);
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "AppCommon.scanerSupportInit", this.TriggerKey, this.TriggerKeyCode);
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "AppCommon.scanerSupport", this.ID, this._refer, nameof(Change_Value));
        }
        catch (Exception e)
        {
            // Failures are written to the console instead of being passed to the caller.
            Console.WriteLine("RsWithScanner - Start: {0}", e.Message);
        }
    }
    public async Task Stop()
    {
        try
        {
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "AppCommon.stopScanerSupport");
        }
        catch (Exception e)
        {
            Console.WriteLine("RsWithScanner - Stop(Dispose): {0}", e.Message);
        }
    }
    #endregion
}
