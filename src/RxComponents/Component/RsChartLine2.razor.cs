/*
 * Draws a line chart through a JavaScript renderer, using labels and series that the parent passes
 * in. The Labels and Series parameters read and write straight through to ItemSource. After each
 * render, if IsRender is true, DataBind destroys the existing chart and fills Option with the
 * title, labels, series, height, dot count and a single Y axis bounded by min and max. It then
 * calls "rskpichartRender" with ID, Option, Objects and CompareSeries. IsRender acts as a gate: it
 * is cleared while a bind is in progress and set again afterwards, so a render that arrives during
 * the awaited script call does not start a second bind.
 */
using ApexCharts;
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using RazorEngineCore;
using RxMES.Core;
using System.Collections.Generic;
using System.Net.Http;
using Telerik.Blazor.Components;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Services;
using Task = System.Threading.Tasks.Task;

namespace JalveTec.RxComponents.Component
{
    public partial class RsChartLine2 : RsComponentBase
    {
        #region [프로퍼티 Data Model]

        /// <summary>
        /// Holds the lists behind the Labels and Series parameters, so the parameters and DataBind
        /// always see the same list objects.
        /// </summary>
        public ViewModel ItemSource { get; set; } = new ViewModel();
        public RsChartOption Option { get; set; } = new RsChartOption();

        #endregion

        #region [Inject]

        [Inject] AppDataService AppDataSvc { get; set; } = null!;
        [Inject] IBlazorDownloadFileService DownFileService { get; set; } = null!;
        [Inject] NavigationManager NavManager { get; set; } = null!;
        [Inject] CommonJSRuntime JS { get; set; } = null!;
        [Inject] IKTTheme KTTheme { get; set; } = null!;

        #endregion

        #region [Prameter]
        [Parameter] public string ChartTitle { get; set; } = "";

        /// <summary>
        /// The setter stores the parent's list reference itself, so ClearData empties the very list
        /// the parent supplied.
        /// </summary>
        [Parameter] public List<object> Labels
        {
            get { return ItemSource.Labels; }
            set { ItemSource.Labels = value; }
        }

        [Parameter] public List<RsChartSeries> Series
        {
            get { return ItemSource.Series; }
            set { ItemSource.Series = value; }
        }

        [Parameter] public List<object> Objects { get; set; } = null!;
        [Parameter] public List<RsCompareChartSeries2> CompareSeries { get; set; } = null!;
        [Parameter] public string Height { get; set; } = "175px";
        [Parameter] public bool IsRender { get; set; } = false;
        [Parameter] public bool IsOpposite { get; set; } = false;

        private decimal _min;
        /// <summary>
        /// Left unset, this is 0, which together with max = 100 gives a default Y range of 0 to
        /// 100.
        /// </summary>
        [Parameter] public decimal min { get => _min; set => _min = value; }

        //Chart Y축 최대값(최소값 ~ 최대값) 파라미터
        [Parameter] public decimal max { get; set; } = 100;
        [Parameter] public int dotCount { get; set; } = 0;

        #endregion

        #region [LifeCycle]

        /// <summary>
        /// Once IsRender is true, every render of the component destroys and redraws the chart.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender) await Task.Delay(0);

            // IsRender defaults to false, so nothing is drawn until the parent sets it.
            if (IsRender)
                await DataBind();
        }

        #endregion

        #region [Function - Data]

        public void ClearData()
        {
            ItemSource.Labels.Clear();
        }

        public async Task DataBind()
        {
            if (IsRender)
            {
                // Cleared first so that a render arriving during the awaited script call below
                // sees false and skips binding.
                IsRender = false;
            
                // Destroy is async void and is not awaited, so the destroy call is only started
                // before the checks and the render call that follow.
                Destroy();
                
                // The null-conditional means a null list compares as not equal to 0 and does not
                // take this branch. An empty list does take it: for example, 0 labels with 3
                // series returns here with the chart already destroyed and the gate re-armed.
                if( (ItemSource.Labels?.Count == 0) || ItemSource.Series?.Count == 0)
                {
                    IsRender = true;
                    return;
                }
                else
                {

                    Option.Title = ChartTitle;
                    Option.Labels = ItemSource.Labels;
                    Option.Series = ItemSource.Series;
                    Option.Height = Height;
                    // Without this clear, each bind would add another axis to Option, which
                    // outlives the call; after every bind exactly one axis remains.
                    Option.Yaxis.Clear(); //YAxis 전체 초기화 후 추가
                    Option.Min = min;
                    Option.Max = max;
                    Option.DotCount = dotCount;

                    // A single left-side axis whose bounds come from the min and max parameters.
                    Option.Yaxis.Add(new()
                    {
                        opposite = false,
                        //Y축 min max 설정
                        min = min,
                        max = max
                    });

                    // Objects and CompareSeries default to null, so they reach the script as null
                    // unless the parent sets them.
                    await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rskpichartRender", ID, Option, Objects, CompareSeries);

                    // Re-armed only after the script call has completed, so the next render binds
                    // again.
                    IsRender = true;
                }
            }
        }

        #endregion

        #region [Function - Other]

        public async void Destroy()
        {
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rschartDestroy", ID, "");
        }

        /// <summary>
        /// Forwards three arbitrary values to "rschart_render" under this component's ID without
        /// touching Option.
        /// </summary>
        public async void RenderScript(object obj1, object obj2, object obj3)
        {
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rschart_render", ID, obj1, obj2, obj3);
        }
        
        #endregion

        #region [View Model]

        public class ViewModel
        {
            public List<object> Labels { get; set; } = new List<object>();
            public List<RsChartSeries> Series { get; set; }
            public List<YAxis> YAxis { get; set; }
        }

        #endregion
    }
}
