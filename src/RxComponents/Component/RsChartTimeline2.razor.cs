/*
 * Renders a timeline chart, drawn by the JavaScript function rschartTimelineRenderV2, into one div
 * whose id is the component ID and whose height comes from Height. The Data, MinDate and MaxDate
 * parameters are views onto ItemSource, which is also the object sent to JavaScript. Assigning a
 * non-empty Data list binds at once. Changing either date sets IsUpdated, so that the next render
 * after the first rebinds and then resets the flag. DataBind destroys the existing chart for the
 * ID before drawing anything new.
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
    public class RsChartTimeline2 : RsComponentBase
    {
        [Inject] private AppDataService AppDataSvc { get; set; } = null;
        [Inject] IBlazorDownloadFileService DownFileService { get; set; } = null;
        [Inject] NavigationManager NavManager { get; set; } = null;
        [Inject] CommonJSRuntime JS { get; set; } = null;
        [Inject] IKTTheme KTTheme { get; set; } = null;

        [Parameter] public string Height { get; set; } = "150px";
        [Parameter] public bool UseCardStyle { get; set; } = true;
        [Parameter] public List<string> Labels { get; set; }

        /// <summary>
        /// Raised only by the date setters; OnAfterRenderAsync checks it on renders after the
        /// first, rebinds and lowers it.
        /// </summary>
        private bool IsUpdated { get; set; }
        /// <summary>
        /// Setting a non-empty list draws the chart immediately. Setting an empty list (or null,
        /// kept as an empty list) keeps the previous chart until the next DataBind.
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
                // Null becomes a new empty list so Count and ClearData never see null; a non-null
                // list is stored by reference, not copied.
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
                // Only a different value marks the chart for rebinding, because the same date
                // arriving again on a parent re-render needs no redraw.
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
            // Without card styling the inner div gets an empty class attribute and the outer one
            // uses the bordered class.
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
                // Binding after the first render ensures the div with this ID is in the page
                // before the JavaScript call.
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
            ItemSource.Items.Clear();
        }

        public async void DataBind()
        {
            Destroy();
            if (ItemSource.Items.Count == 0) return;

            // The whole ItemSource is passed, including the computed Min and Max strings, not only
            // the items.
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rschartTimelineRenderV2", ID, ItemSource);
        }

        public async void Destroy()
        {
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rschartDestroy", ID, "");
        }

        public class ChartDataItem {
            public string Name { get; set; }
            public DateTime FrDate { get; set; }
            public DateTime ToDate { get; set; }
            public bool Status { get; set; }
            /// <summary>
            /// Besides the date range, each item carries WorkStatus, WorkStatusName and
            /// ColorOption, all sent to the JavaScript side as part of Items.
            /// </summary>
            public string WorkStatus { get; set; }
            public string WorkStatusName { get; set; }
            public string ColorOption { get; set; }
        }

        public class ViewModel
        {
            public List<ChartDataItem> Items { get; set; } = new();
            public DateTime MinDate { get; set; }
            public DateTime MaxDate { get; set; }
            /// <summary>
            /// Min forces minutes and seconds to 00:00 and Max forces them to 59:59, so 09:05 on
            /// both ends gives a range from 09:00:00 to 09:59:59.
            /// </summary>
            public string Min
            {
                get
                {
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
