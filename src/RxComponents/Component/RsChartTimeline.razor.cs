/*
 * Draws a timeline chart through JavaScript interop into a div identified by the component ID. The
 * div is wrapped in card classes when UseCardStyle is true and in a plain bordered div otherwise.
 * Data, MinDate and MaxDate all write into the shared ItemSource model. A non-empty Data
 * assignment binds right away, while a changed MinDate or MaxDate only raises IsUpdated, which the
 * next non-first render consumes by rebinding. Every bind first destroys the chart for this ID and
 * then, if items exist, hands the whole ItemSource to the render function, so the JavaScript side
 * receives the items together with the Min and Max range strings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using BlazorDownloadFile;
using JalveTec.Services;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;
 

namespace JalveTec.RxComponents.Component
{
    public class RsChartTimeline : RsComponentBase
    {
        [Inject] private AppDataService AppDataSvc { get; set; } = null;
        [Inject] IBlazorDownloadFileService DownFileService { get; set; } = null;
        [Inject] NavigationManager NavManager { get; set; } = null;
        [Inject] CommonJSRuntime JS { get; set; } = null;
        [Inject] IKTTheme KTTheme { get; set; } = null;

        [Parameter] public string Height { get; set; } = "150px";
        [Parameter] public bool UseCardStyle { get; set; } = true;
        [Parameter] public List<string> Labels { get; set; }

        private bool IsUpdated { get; set; }
        /// <summary>
        /// Setting a non-empty list draws the chart immediately, without waiting for a render.
        /// Setting an empty list (or null, kept as an empty list) draws nothing, and the previous
        /// chart stays until the next DataBind.
        /// </summary>
        [Parameter]
        public List<ChartDataItem> Data
        {
            get
            {
                return ItemSource.Items;
            }
            set
            {
                ItemSource.Items = value ?? new();
                if(ItemSource.Items.Count > 0)
                {
                    DataBind();
                }
                
            }
        }
        [Parameter]
        public DateTime MinDate
        {
            get
            {
                return ItemSource.MinDate;
            }
            set
            {
                // Parameters are reassigned on each parent render, so the equality check keeps an
                // unchanged date from forcing a redraw.
                if(ItemSource.MinDate != value)
                {
                    ItemSource.MinDate = value;
                    IsUpdated = true;
                }
                
            }
        }
        [Parameter]
        public DateTime MaxDate
        {
            get
            {
                return ItemSource.MaxDate;
            }
            set
            {
                if (ItemSource.MaxDate != value)
                {
                    ItemSource.MaxDate = value;
                    IsUpdated = true;
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            string containerClass = UseCardStyle ? "card card-bordered" : "bordered";
            string bodyClass = UseCardStyle ? "card-body" : "";
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", containerClass);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", bodyClass);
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
                // Parameters are set before the first render, so a bind from the Data setter can
                // run before this div exists; binding again here draws once the element is in the
                // page.
                DataBind();
            }
            else
            {
                if(IsUpdated)
                {
                    DataBind();
                    IsUpdated = false;
                }
            }
        }

        public void ClearData()
        {
            // Empties the list in place; since the Data setter keeps the caller's list reference,
            // the parent's list is emptied too.
            ItemSource.Items.Clear();
        }

        public async void DataBind()
        {
            Destroy();
            // With no items the old chart is still removed, so the area is left blank.
            if (ItemSource.Items.Count == 0) return;

            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rschartTimelineRender", ID, ItemSource);
        }

        public async void Destroy()
        {
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rschartDestroy", ID, "");
        }

        public class ChartDataItem {
            public string Name { get; set; }
            /// <summary>
            /// Dates travel as strings and are passed to the JavaScript side unchanged.
            /// </summary>
            public string FrDate { get; set; }
            public string ToDate { get; set; }
            public bool Status { get; set; }
        }

        public class ViewModel
        {
            public List<ChartDataItem> Items { get; set; } = new();
            public DateTime MinDate { get; set; }
            public DateTime MaxDate { get; set; }
            public string Min
            {
                get
                {
                    // Min starts at the top of MinDate's hour and Max ends at the last second of
                    // MaxDate's hour, so both ends cover whole hours; for example, 14:37 on both
                    // gives 14:00:00 to 14:59:59.
                    return MinDate.ToString("yyyy-MM-dd HH:00:00");
                }
            }
            public string Max
            {
                get
                {
                    return MaxDate.ToString("yyyy-MM-dd HH:59:59");
                }
            }
        }
        public ViewModel ItemSource { get; set; } = new ();
        RsChartOption Option { get; set; } = new();

    }

}
