/*
 * Draws a single-line chart in the browser through JavaScript interop. The chart sits inside a
 * bordered card that holds one empty div, sized by Height and identified by the component ID. The
 * Labels and Series parameters read and write the shared ItemSource model rather than fields of
 * their own. After each render, when IsRender is true, DataBind destroys any chart already drawn
 * for that ID. Then, if data is present, it copies title, labels, series and height into Option
 * and calls the render function with it. IsRender is both the gate for binding and a flag that is
 * turned off while a bind is in progress.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

using BlazorDownloadFile;
using Faker;
using JalveTec.Services;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;
using ApexCharts;

namespace JalveTec.RxComponents.Component
{
    public class RsChartSingleLine : RsComponentBase
    {
        [Inject] private AppDataService AppDataSvc { get; set; } = null;
        [Inject] IBlazorDownloadFileService DownFileService { get; set; } = null;
        [Inject] NavigationManager NavManager { get; set; } = null;
        [Inject] CommonJSRuntime JS { get; set; } = null;
        [Inject] IKTTheme KTTheme { get; set; } = null;

        [Parameter] public string ChartTitle { get; set; } = "";
        [Parameter] public string Height { get; set; } = "175px";
        [Parameter] public bool IsRender { get; set; } = false;
        [Parameter] public bool IsOpposite { get; set; } = false;

        [Parameter]
        public List<object> Labels
        {
            get
            {
                return ItemSource.Labels;
            }
            set
            {
                ItemSource.Labels = value;
            }
        }
        [Parameter]
        public List<RsChartSeries> Series
        {
            get
            {
                return ItemSource.Series;
            }
            set
            {
                ItemSource.Series = value;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card card-bordered");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-body");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "id", ID);
            builder.AddAttribute(6, "style", "height: " + Height + ";");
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
            if (IsRender)
            {
                DataBind();
            }
        }

        public void ClearData()
        {
            // Clears the label list in place, and that is the same list the parent passed in
            // through Labels; Series is left untouched.
            ItemSource.Labels.Clear();
        }

        public async void DataBind()
        {
            if(IsRender)
            {
                IsRender = false;
                Destroy();
                // A null list gives a null count, which is not equal to zero, so only an existing
                // empty list stops here; when it does, IsRender stays false and later renders skip
                // binding until the parent sets it true again.
                if (ItemSource.Labels?.Count == 0 || ItemSource.Series?.Count == 0) return;
                Option.Title = ChartTitle;
                Option.Labels = ItemSource.Labels;
                Option.Series = ItemSource.Series;
                Option.Height = Height;
                
                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rsSinglechartRender", ID, Option);
                IsRender = true;
            }
            
           
        }

        public async void Destroy()
        {
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rschartDestroy", ID, "");
        }

        public class ViewModel
        {
            public List<object> Labels { get; set; } = new List<object>();
            public List<RsChartSeries> Series { get; set; }
            public List<ApexCharts.YAxis> YAxis { get; set; }
        }
        public ViewModel ItemSource { get; set; } = new ViewModel();
        /// <summary>
        /// Reused across binds; each bind overwrites its title, labels, series and height before
        /// passing it to JavaScript.
        /// </summary>
        public RsChartOption Option { get; set; } = new RsChartOption();

    }

}
