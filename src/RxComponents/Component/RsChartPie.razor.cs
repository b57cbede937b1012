/*
 * Collects category/value pairs and sends the whole ItemSource, with its Data list and Type, to
 * the script function "rsAmPieChartRender". No lifecycle method binds data, so the chart appears
 * only when the caller invokes DataBind. Before each render, DataBind starts
 * "RsAmColChart.dispose" for this ID without awaiting it.
 */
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
    public partial class RsChartPie : RsComponentBase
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

        [Parameter] public string Height { get; set; } = "350px";

        #endregion

        #region [LifeCycle]

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Nothing is bound here, unlike the other chart components; drawing depends entirely
            // on an explicit DataBind call.
            if (firstRender) await Task.Delay(0);
        }

        #endregion

        #region [Function - Data]

        public void ClearData()
        {
            ItemSource.Data.Clear();
        }

        public void AddData(string name, decimal value)
        {
            ItemSource.Data.Add(new RsPieChartItem { Category = name, Value = value });
        }


        /// <summary>
        /// ClearData is not called, so calling this twice with 3 labels each sends 6 items. Call
        /// ClearData first to replace the data.
        /// </summary>
        public void DataBind(List<string> labels, List<decimal> values)
        {
            for (int i = 0; i < labels?.Count; i++)
            {
                // values is read by the same index as labels, so it needs at least labels.Count
                // items.
                AddData(labels[i], values[i]);
            }

            DataBind();
        }

        public async void DataBind()
        {
            await Task.Delay(0);

            Destroy();

            // ItemSource is passed whole, so the script receives both the items and Type.
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rsAmPieChartRender", ID, ItemSource);
        }

        #endregion

        #region [Function - Other]

        public async void Destroy()
        {
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsAmColChart.dispose", ID, "");
        }

        #endregion

        #region [View Model]

        public class ViewModel
        {
            public List<RsPieChartItem> Data { get; set; } = new List<RsPieChartItem>();
            /// <summary>
            /// Sent to the script together with Data; it defaults to "pie".
            /// </summary>
            public string Type { get; set; } = "pie";
        }

        #endregion
    }
}
