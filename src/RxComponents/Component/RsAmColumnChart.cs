/*
 * Renders a sized container whose inner div carries the component's ID. It drives a JavaScript
 * column chart in that div through RsAmColChart functions, called via CommonJSRuntime. The rows
 * and the x-range live in ItemSource, and the Data property forwards to ItemSource.Data. No
 * JavaScript call is made automatically after rendering, so the host calls Render once the div
 * exists. Render runs dispose, init, databind and the x-range update, in that order.
 */
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Services;

namespace JalveTec.RxComponents.Component;

public class RsAmColumnChart: RsComponentBase
{
    [Parameter]
    public string Height { get; set; } = "350px";

    [Parameter]
    public string Width { get; set; } = "100%";
    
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
        builder.AddAttribute(1, "class", "position-relative");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class");
        builder.AddAttribute(4, "style", "height:" + Height);
        builder.OpenElement(5, "div");
        // Every JavaScript call passes ID, which finds the chart through this id attribute.
        builder.AddAttribute(6, "id", ID);
        builder.AddAttribute(7, "style", "height:100%;width:" + Width + ";");
        builder.CloseElement();
        builder.CloseElement();
        // A white 70 by 17 pixel box placed over the chart area's bottom-left corner, stacked
        // above it by z-index.
        builder.AddMarkupContent(8, "<div class=\"position-absolute bg-white z-index-1\" style=\"bottom:6px;left:3px;width:70px;height:17px\"></div>");
        builder.CloseElement();
    }
    
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
            await Task.Delay(0);
    }
    
    
    
    public async Task Init()
    {
        await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo,"RsAmColChart.init",ID,Option);
    }

    /// <summary>
    /// Clears only Labels. Data and DataRange are kept, so the next DataBind resends the same rows.
    /// </summary>
    public void ClearData()
    {
        ItemSource.Labels.Clear();
    }

    public async Task DataBind()
    {
        await Task.Delay(0);
        // Sends the whole Data list each time; the chart created by Init must already exist.
        await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo,"RsAmColChart.databind",ID,ItemSource.Data);
    }
    
    public async Task UpdateCl()
    {
        await Task.Delay(0);
        // Applies DataRange to the x-axis of this column chart.
        await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo,"RsAmColChart.updateDataXRange",ID,ItemSource.DataRange);
    }

    public async Task Destroy()
    {
        await Task.Delay(0);
        await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo,"RsAmColChart.dispose",ID);
    }

    /// <summary>
    /// Disposing first lets the chart be rebuilt from scratch with the current Option, Data and
    /// DataRange.
    /// </summary>
    public async Task Render()
    {
        await Destroy();
        await Init();
        await DataBind();
        await UpdateCl();
    }
    
}
