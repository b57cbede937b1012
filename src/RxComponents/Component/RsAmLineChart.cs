/*
 * Renders a padded container whose inner div carries the component's ID. It drives a JavaScript
 * line chart in that div through RsAmColChart functions. It works like RsAmColumnChart, but Init
 * calls initLine, the range update targets the y-axis, and MaxCount is passed with both the full
 * bind and single-point adds. Render runs dispose, init, databind and the y-range update, in that
 * order. DataAdd adds points to the chart only through JavaScript and leaves ItemSource.Data
 * untouched.
 */
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Services;

namespace JalveTec.RxComponents.Component;

public class RsAmLineChart: RsComponentBase
{
    [Parameter]
    public string Height { get; set; } = "550px";

    [Parameter]
    public string Width { get; set; } = "100%";

    /// <summary>
    /// Sent to JavaScript with every databind and dataAdd call; not used on the C# side.
    /// </summary>
    [Parameter] public int MaxCount { get; set; } = 20;
    
    [Inject] private AppDataService AppDataSvc { get; set; } = null!;

    [Inject] private IBlazorDownloadFileService DownFileService { get; set; } = null!;

    [Inject] private NavigationManager NavManager { get; set; } = null!;

    [Inject] private CommonJSRuntime JS { get; set; } = null!;

    [Inject] private IKTTheme KTTheme { get; set; } = null!;

    public class ViewModel
    {
        public List<string> Labels { get; set; } = new List<string>();

        public List<RsAmColChartDataItem> Data { get; set; } =  new List<RsAmColChartDataItem>();
            
        public RsAmChartCL DataRange { get; set; } =  new RsAmChartCL();
    }

    public List<RsAmColChartDataItem> Data
    {
        get {return ItemSource.Data;} 
        set {ItemSource.Data = value;}
    }
    
    public ViewModel ItemSource { get; set; } = new ViewModel();

    public RsChartOption Option { get; set; } = new RsChartOption();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "position-relative p-0");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "px-0 py-1");
        builder.AddAttribute(4, "style", "height:" + Height);
        builder.OpenElement(5, "div");
        // Every JavaScript call passes ID, which finds the chart through this id attribute.
        builder.AddAttribute(6, "id", ID);
        builder.AddAttribute(7, "style", "height:100%;width:" + Width + ";");
        builder.CloseElement();
        builder.AddMarkupContent(8, "<div class=\"position-absolute bg-white z-index-1\" style=\"bottom:6px;left:3px;width:70px;height:17px\"></div>");
        builder.CloseElement();
        builder.CloseElement();
    }
    
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
            await Task.Delay(0);
    }
    
    
    
    public async Task Init()
    {
        // Uses initLine rather than the column chart's init.
        await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo,"RsAmColChart.initLine",ID,Option);
    }

    public void ClearData()
    {
        // Clears only Labels; Data and DataRange are kept.
        ItemSource.Labels.Clear();
    }
    
    public async Task DataBind()
    {
        await Task.Delay(0);
        // Sends the whole Data list together with MaxCount.
        await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo,"RsAmColChart.databind",ID,ItemSource.Data,MaxCount);
    }
    
    public async Task UpdateCl()
    {
        await Task.Delay(0);
        // Applies DataRange to the y-axis.
        await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo,"RsAmColChart.updateDataYRange",ID,ItemSource.DataRange);
    }

    public async Task Destroy()
    {
        await Task.Delay(0);
        await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo,"RsAmColChart.dispose",ID);
    }

    /// <summary>
    /// Rebuilds the chart from ItemSource. Points added with DataAdd are not in ItemSource.Data, so
    /// they are dropped.
    /// </summary>
    public async Task Render()
    {
        await Destroy();
        await Init();
        await DataBind();
        await UpdateCl();
    }

    public async Task Refresh()
    {
        // InvokeAsync lets callers outside the render context, such as timers, re-render the
        // markup. The JavaScript chart is not redrawn by this call.
        await InvokeAsync(StateHasChanged);
    }

    public async Task DataAdd(RsAmColChartDataItem item)
    {
        await Task.Delay(0);
        // Sends one item and MaxCount to the live chart.
        await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo,"RsAmColChart.dataAdd",ID,item, MaxCount);
    }
}
