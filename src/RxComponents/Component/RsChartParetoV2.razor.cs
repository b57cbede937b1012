/*
 * Builds the same Pareto data as the other Pareto component: a column series of counts plus
 * cumulative and share percentage lines. It also sets a category X axis with its tooltip turned
 * off, and renders through "rschartParetoV2Render". OnAfterRenderAsync rebuilds ItemSource from
 * the Labels and Data parameters on every render. DataBind then destroys the previous chart,
 * checks that the lists are non-empty and the same length, and computes the percentages. Last, it
 * fills Option and calls the script.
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
    public partial class RsChartParetoV2 : RsComponentBase
    {
        #region [프로퍼티 Data Model]

        public ViewModel ItemSource { get; set; } = new ViewModel();
        private RsChartOption Option { get; set; } = new RsChartOption();

        #endregion

        #region [Inject]

        [Inject] AppDataService AppDataSvc { get; set; } = null!;
        [Inject] IBlazorDownloadFileService DownFileService { get; set; } = null!;
        [Inject] NavigationManager NavManager { get; set; } = null!;
        [Inject] CommonJSRuntime JS { get; set; } = null!;
        [Inject] IKTTheme KTTheme { get; set; } = null!;

        #endregion

        #region [Prameter]

        [Parameter] public List<string> Labels { get; set; }
        [Parameter] public List<decimal> Data { get; set; }
        [Parameter] public string Height { get; set; } = "350px";

        #endregion

        #region [LifeCycle]

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Called on each render, so a parameter change and an unrelated re-render both redraw
            // the chart.
            DataBind(Labels, Data);

            if (firstRender) await Task.Delay(0);
        }

        #endregion

        #region [Function - Data]

        public void ClearData()
        {
            // Values3 stays as it is here and is cleared only inside DataBind.
            ItemSource.Labels.Clear();
            ItemSource.Values1.Clear();
            ItemSource.Values2.Clear();
        }

        public void AddData(string name, decimal value)
        {
            ItemSource.Labels.Add(name);
            ItemSource.Values1.Add(value);
        }

        public void DataBind(List<string> labels, List<decimal> values)
        {
            ClearData();
            // labels[i] and values[i] are paired by index. If labels has 4 items and values only
            // 3, values[3] throws before any drawing.
            for (int i = 0; i < labels?.Count; i++)
            {
                AddData(labels[i], values[i]);
            }

            DataBind();
        }

        public async void DataBind()
        {
            // Not awaited, and it runs before the early returns, so invalid input still removes
            // any existing chart.
            Destroy();
            // Requires one count per label. AddData keeps the two lists equal, but ItemSource is
            // public and can be filled directly.
            if (ItemSource.Labels.Count == 0 || ItemSource.Values1.Count != ItemSource.Labels.Count) return;

            ItemSource.Values2.Clear();
            ItemSource.Values3.Clear();

            decimal total = ItemSource.Values1.Sum();
            //해당건이 없을 경우 overflow exception 방지
            decimal itemSum = new decimal(0);
            // A zero total would be the divisor in the loop below. Negative counts could also
            // cancel out to zero and land here.
            if (total == decimal.Zero)
            {
                return;
            }

            // Example: 6, 3, 1 gives a total of 10, so Values2 is 60, 90, 100 and Values3 is 60,
            // 30, 10. The last cumulative value is always 100 because itemSum ends equal to total.
            foreach (decimal val in ItemSource.Values1)
            {
                itemSum += val;
                ItemSource.Values2.Add(Math.Round(itemSum / total * 100));
                ItemSource.Values3.Add(Math.Round(val / total * 100));
            }

            Option.Height = Height;
            Option.Title = Title;

            Option.Labels = ItemSource.Labels.Cast<object>().ToList();
            // Cleared because Option is kept between binds.
            Option.Series.Clear();
            Option.Series.Add(new()
            {
                SeriesType = RsChartSeriesType.Column,
                Name = "카운트",
                Data = ItemSource.Values1
            });
            Option.Series.Add(new()
            {
                SeriesType = RsChartSeriesType.Line,
                Name = "백분율",
                Data = ItemSource.Values2
            });
            Option.Series.Add(new()
            {
                SeriesType = RsChartSeriesType.Line,
                Name = "점유율",
                Data = ItemSource.Values3
            });

            // Replaced on every bind, giving a category axis whose hover tooltip is disabled.
            Option.XAxis = new()
            {
                Type = "category",
                Tooltip = new()
                {
                    Enabled = false
                }
            };

            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rschartParetoV2Render", ID, Option);
        }

        #endregion

        #region [Function - Other]

        public async void Destroy()
        {
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rschartDestroy", ID, "");
        }

        #endregion

        #region [View Model]

        public class ViewModel
        {
            public List<string> Labels { get; set; } = new List<string>();
            public List<decimal> Values1 { get; set; } = new List<decimal>(); //카운트
            public List<decimal> Values2 { get; set; } = new List<decimal>(); //백분율
            public List<decimal> Values3 { get; set; } = new List<decimal>(); //점유율
        }

        #endregion
    }
}
