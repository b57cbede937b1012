/*
 * Draws a line chart through JavaScript, building an RsChartOption from ItemSource, the title and
 * height parameters, and Y axes derived from CompareSeries. The Labels and Series parameters write
 * straight into ItemSource. IsRender acts as the trigger: after each render the component calls
 * DataBind while IsRender is true. DataBind clears the flag while it works and sets it again only
 * after the draw call returns.
 */
using ApexCharts;
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Services;

namespace JalveTec.RxComponents.Component;

public partial class RsChartLine : RsComponentBase
{
    /// <summary>
    /// The setter stores the caller's list itself in ItemSource, so ClearData empties that same
    /// list.
    /// </summary>
    [Parameter]
    public List<object> Labels {
        get { return ItemSource.Labels; }
        set { ItemSource.Labels = value; }
    }
    [Parameter]
    public List<RsChartSeries> Series
    {
        get { return ItemSource.Series; }
        set { ItemSource.Series = value; }
    }
    [Parameter] public string ChartTitle { get; set; } = "";
    [Parameter] public string Height { get; set; } = "175px";
    [Parameter] public bool IsRender { get; set; } = false;
    [Parameter] public List<object> Objects { get; set; }
    [Parameter] public List<RsCompareChartSeries> CompareSeries { get; set; }
    [Parameter] public bool IsOpposite { get; set; } = false;

    #region ##### Inject #####

    [Inject] private AppDataService AppDataSvc { get; set; } = default!;
    [Inject] private IBlazorDownloadFileService DownFileService { get; set; } = default!;
    [Inject] private NavigationManager NavManager { get; set; } = default!;
    [Inject] private CommonJSRuntime JS { get; set; } = default!;
    [Inject] private IKTTheme KTTheme { get; set; } = default!;

    #endregion
    public ViewModel ItemSource { get; set; } = new ViewModel();
    public RsChartOption Option { get; set; } = new RsChartOption();

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await Task.Delay(0);
        }
        // This runs after every render, not only the first, so while IsRender stays true each
        // re-render destroys and redraws the chart.
        if (IsRender) { await DataBind(); }
    }

    #region ##### Method #####
    public class ViewModel
    {
        public List<object> Labels { get; set; } = new List<object>();
        public List<RsChartSeries> Series { get; set; }
        public List<YAxis> YAxis { get; set; }
    }

    /// <summary>
    /// Clears only the labels and leaves Series as it is.
    /// </summary>
    public void ClearData()
    {
        ItemSource.Labels.Clear();
    }

    public async Task DataBind()
    {
        // IsRender is cleared before the awaited JavaScript call, so a render that arrives while
        // this call is in progress finds the flag false and returns at once.
        if (!IsRender) return;
        IsRender = false;
        Destroy();
        // Empty labels or empty series stop here with IsRender left false, so nothing redraws
        // until the parent sets it true again. A null list does not compare equal to 0, so it
        // passes this check.
        if (ItemSource.Labels?.Count == 0 || ItemSource.Series?.Count == 0) return;

        Option.Title = ChartTitle;
        Option.Labels = ItemSource.Labels;
        Option.Series = ItemSource.Series;
        Option.Height = this.Height;

        // The axes are rebuilt on every bind, so axes from an earlier CompareSeries do not
        // accumulate.
        Option.Yaxis.Clear();

        decimal? minLeftAxis = null;
        decimal? maxLeftAxis = null;
        decimal? minRightAxis = null;
        decimal? maxRightAxis = null;

        // Opposite series widen the left range and the others widen the right range. For example,
        // opposite series spanning 5..20 and 2..8 give a left axis of 2..20. Series with no points
        // add no axis; with no CompareSeries there is none.
        foreach (var series in CompareSeries ?? new List<RsCompareChartSeries>())
        {
            if (series.Data.Count > 0)
            {
                if (series.Opposite)
                {
                    var _min = series.Data.Min(x => x.Y);

                    if (minLeftAxis == null)
                    {
                        minLeftAxis = _min;
                    }
                    else if (minLeftAxis > _min)
                    {
                        minLeftAxis = _min;
                    }

                    var _max = series.Data.Max(x => x.Y);
                    if (maxLeftAxis == null)
                    {
                        maxLeftAxis = _max;
                    }
                    else if (_max > maxLeftAxis)
                    {
                        maxLeftAxis = _max;
                    }
                }
                else
                {
                    var _min = series.Data.Min(x => x.Y);
                    if (minRightAxis == null)
                    {
                        minRightAxis = _min;
                    }
                    else if (minRightAxis > _min)
                    {
                        minRightAxis = _min;
                    }

                    var _max = series.Data.Max(x => x.Y);
                    if (maxRightAxis == null)
                    {
                        maxRightAxis = _max;
                    }
                    else if (_max > maxRightAxis)
                    {
                        maxRightAxis = _max;
                    }
                }

                // One axis is added per non-empty series, with placeholder bounds that are filled
                // in below from the range of its side.
                Option.Yaxis.Add(new RsChartOptionYAxis() { opposite = series.Opposite, min = 0, max = 0 });
            }
        }

        // Every axis here came from a series that also set minLeftAxis and maxLeftAxis, so the
        // casts read values that are set; the same holds for the right side.
        var left = Option.Yaxis.Where(x => x.opposite).ToList();
        foreach (var item in left)
        {
            // All axes on one side share one range; for example, two opposite axes both get 2..20.
            item.min = (decimal)minLeftAxis;
            item.max = (decimal)maxLeftAxis;
        }

        var right = Option.Yaxis.Where(x => !x.opposite).ToList();
        foreach (var item in right)
        {
            item.min = (decimal)minRightAxis;
            item.max = (decimal)maxRightAxis;
        }

        await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rschartRender", ID, Option, Objects, CompareSeries);
        // Set only after the JavaScript call completes, which arms the redraw for the next render.
        IsRender = true;
    }

    public async void Destroy()
    {
        await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rschartDestroy", ID, "");
    }

    /// <summary>
    /// Forwards three caller-built objects to the JavaScript render function for this chart ID,
    /// without touching Option or ItemSource.
    /// </summary>
    public async void RenderScript(object obj1, object obj2, object obj3)
    {
        await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rschart_render", ID, obj1, obj2, obj3);
    }
    #endregion
}
