/*
 * Renders an empty bordered card whose inner div, identified by ID and sized by Height, is filled
 * by the browser-side chart function rsControlchartRender. Labels and Series pass straight through
 * to ItemSource. DataBind copies them, together with ChartTitle, Height, UCL and LCL, into Option
 * and sends that to script. IsRender works as a redraw switch: after every render, while it is
 * true, DataBind removes the previous chart with rschartDestroy and draws a new one.
 */
using ApexCharts;
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using RxMES.Core.Model.MM;
using System;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Reflection.Metadata;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using JalveTec.Common.AppCommon;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using Elvavo.RxControls.Data.Entity;
using Elvavo.RxEntityFramework;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Services;
using Microsoft.AspNetCore.Components.Forms;
using Telerik.DataSource.Extensions;
using Telerik.DataSource;

namespace JalveTec.RxComponents.Component
{
    public class RsControlChart : RsComponentBase
    {
        [Parameter]
        public string Height { get; set; } = "175px";
        [Parameter]
        public bool IsRender { get; set; } = false;

        [Parameter]
        public bool IsOpposite { get; set; } = false;

        [Parameter]
        public string ChartTitle { get; set; } = "";

        /// <summary>
        /// Setting this parameter replaces ItemSource's list rather than its contents.
        /// </summary>
        [Parameter]
        public List<object> Labels
        {
            get { return ItemSource.Labels; }
            set
            {
                ItemSource.Labels = value;
            }
        }  
        [Parameter]
        public List<RsChartSeries> Series
        {
            get { return ItemSource.Series; }
            set
            {
                ItemSource.Series = value;
            }
        }

        [Parameter]
        public decimal? UCL { get; set; }

        [Parameter]
        public decimal? LCL { get; set; }

        public ViewModel ItemSource { get; set; } = new ViewModel();
        public RsChartOption Option { get; set; } = new RsChartOption();
         
        
        [Inject]
        private AppDataService AppDataSvc { get; set; } = null;

        [Inject]
        private BlazorDownloadFile.IBlazorDownloadFileService DownFileService { get; set; } = null;
        [Inject]
        private NavigationManager NavManager { get; set; } = null;
        [Inject]
        private CommonJSRuntime JS { get; set; } = null;
        [Inject]
        private IKTTheme KTTheme { get; set; } = null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card card-bordered");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-body");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "id", ID);
            builder.AddAttribute(6, "style", $"height: {Height};");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await Task.Delay(0);
            }

            if (IsRender == true)
            {
                DataBind();
            }
        }

        /// <summary>
        /// Empties Labels in place and keeps Series, so the next DataBind removes the chart and
        /// stops without drawing.
        /// </summary>
        public void ClearData()
        {
            ItemSource.Labels.Clear();
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. IsRender is cleared while drawing and
        /// set back afterwards, so every later render draws the chart again.
        /// </summary>
        public async void DataBind()
        {
            if (IsRender)
            {
                IsRender = false;
                // Destroy is async void and is not awaited before the render call is sent.
                Destroy();
                // A null list gives a null Count, which is not 0, so only an empty list stops
                // here. In that case IsRender stays false, and later renders do not redraw until
                // it is set again.
                if (ItemSource.Labels?.Count == 0 || ItemSource.Series?.Count == 0)
                    return;

                Option.Title = ChartTitle;
                Option.Labels = ItemSource.Labels;
                Option.Series = ItemSource.Series;
                Option.Height = Height;
                Option.UCL = UCL;
                Option.LCL = LCL;
                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rsControlchartRender", new object[] { ID, Option });

           
                IsRender = true;
            }

        }

        public async void Destroy()
        {

            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rschartDestroy", new object[] { ID, "" });

        }

        #region Common       
        /// <summary>
        /// DataBind reads only Labels and Series, so YAxis is never sent to the chart.
        /// </summary>
        public class ViewModel
        {
            public List<RsChartSeries> Series { get; set; }
            public List<object> Labels { get; set; } = new List<object>();
            public List<YAxis> YAxis { get; set; }
        }


        #endregion
    }
}
