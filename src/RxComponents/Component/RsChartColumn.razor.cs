/*
 * Collects category/value pairs in ItemSource and hands them to a JavaScript column chart keyed by
 * the component's ID. DataBind first disposes any chart for that ID, then renders from whatever
 * ItemSource currently holds.
 */
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Services;

namespace JalveTec.RxComponents.Component;

public partial class RsChartColumn : RsComponentBase
{
    [Parameter] public string Height { get; set; } = "350px";
    #region ##### Inject #####

    [Inject] private AppDataService AppDataSvc { get; set; } = default!;
    [Inject] private IBlazorDownloadFileService DownFileService { get; set; } = default!;
    [Inject] private NavigationManager NavManager { get; set; } = default!;
    [Inject] private CommonJSRuntime JS { get; set; } = default!;
    [Inject] private IKTTheme KTTheme { get; set; } = default!;

    #endregion
    public ViewModel ItemSource { get; set; } = new ViewModel();
    RsChartOption Option { get; set; } = new RsChartOption();

    #region ##### Override #####
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await Task.Delay(0);
        }
    }

    #endregion

    #region ##### Method #####
    public void ClearData()
    {
        ItemSource.Data.Clear();
    }

    /// <summary>
    /// Appends only and replaces nothing, so call ClearData first to bind a fresh set of data.
    /// </summary>
    public void AddData(string name, decimal value)
    {
        ItemSource.Data.Add(new RsPieChartItem() { Category = name, Value = value });
    }

    /// <summary>
    /// Pairs labels and values by index and appends them before rendering; for example, ["A","B"]
    /// with [3,5] adds A=3 and B=5. values needs at least as many entries as labels. Null labels
    /// add nothing, but the chart is still rendered from the existing data.
    /// </summary>
    public void DataBind(List<string> labels, List<decimal> values)
    {
        for (int i = 0; i < labels?.Count; i++)
        {
            AddData(labels[i], values[i]);
        }
        DataBind();
    }

    /// <summary>
    /// Destroy is async void, so it is started here but not awaited before the render call.
    /// </summary>
    public async void DataBind()
    {
        Destroy();
        await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rsAmColumnChartRender", ID, ItemSource);
    }

    public async void Destroy()
    {
        await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsAmColChart.dispose", ID, "");
    }
    #endregion
    public class ViewModel
    {
        public List<RsPieChartItem> Data { get; set; } = new List<RsPieChartItem>();
        public string Type { get; set; } = "pie";
    }
}
