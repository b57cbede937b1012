/*
 * Collects title/count pairs in ItemSource.Items and hands them as an array to the script function
 * "KTChartsWidget16.databind" under this component's ID. Binding happens automatically only once,
 * on the first render. Data added later appears only after the caller invokes DataBind or
 * ChartRender, and no destroy call is made before rendering.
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
    public partial class RsChartPareto2 : RsComponentBase
    {
        #region [프로퍼티 Data Model]

        private ViewModel ItemSource { get; set; } = new ViewModel();
        
        #endregion

        #region [Inject]

        [Inject] AppDataService AppDataSvc { get; set; } = null!;
        [Inject] IBlazorDownloadFileService DownFileService { get; set; } = null!;
        [Inject] NavigationManager NavManager { get; set; } = null!;
        [Inject] CommonJSRuntime JS { get; set; } = null!;
        [Inject] IKTTheme KTTheme { get; set; } = null!;

        #endregion
        
        #region [LifeCycle]

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Only the first render binds, so the chart shows whatever Items holds at that moment,
            // typically nothing until the caller adds data and calls DataBind.
            if (firstRender)
            {
                await Task.Delay(0);
                DataBind();
            }
        }

        #endregion

        #region [Function - Data]

        public void ClearData()
        {
            ItemSource.Items.Clear();
        }

        /// <summary>
        /// Appends without checking for existing titles, so duplicates become separate entries.
        /// </summary>
        public void AddData(string name, int value)
        {
            ItemSource.Items.Add(new ItemViewModel{
                Title = name,
                Count = value
            });
        }
        public void DataBind()
        {
            ChartRender();
        }

        public async void ChartRender()
        {
            // ToArray passes a snapshot of the current items list to the script call.
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "KTChartsWidget16.databind", ID, ItemSource.Items.ToArray());
        }

        public class ViewModel
        {
            public DateTime StdDate { get; set; }
            public List<ItemViewModel> Items { get; set; } = new List<ItemViewModel>();
            
        }
        public class ItemViewModel
        {
            public string Title { get; set; }
            public int Count { get; set; }
        }

        #endregion
    }
}
