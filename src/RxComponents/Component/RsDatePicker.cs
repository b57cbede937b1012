/*
 * Turns a plain text input into a browser date or date-range picker. After the first render,
 * ReInit calls RsDatePicker.init with a DotNetObjectReference so that script can call back
 * Change_Value. JS_Change_Value then stores the chosen dates, writes them into ItemSource at
 * FrPath and ToPath, and raises OnChagned. Any change to FrDateTime or ToDateTime, whether from a
 * parent parameter or from that callback, calls Refresh. Once the component has rendered, Refresh
 * pushes the dates to script through RsDatePicker.update. ToValue and ToDate convert between the
 * two dates and the text in Value, formatted as "yyyy-MM-dd" or "yyyy-MM-dd - yyyy-MM-dd".
 */
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using RxMES.Core.Model.Base;
using System;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.IO;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Net.Http.Json;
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
    public class RsDatePicker : RsComponentBase
    {
        [Parameter]
        public string ContainerClass { get; set; } = "fv-row mb-8";
        [Parameter]
        public bool IsWithoutContainer { get; set; } = false;

        /// <summary>
        /// ReInit and Refresh turn the seven IsDisable flags into weekday numbers from 0 (Sunday)
        /// to 6 (Saturday).
        /// </summary>
        [Parameter]
        public bool IsDisableSunday { get; set; }

        [Parameter]
        public bool IsDisableMonday { get; set; }

        [Parameter]
        public bool IsDisableTuesday { get; set; }

        [Parameter]
        public bool IsDisableWednesday { get; set; }

        [Parameter]
        public bool IsDisableThursday { get; set; }

        [Parameter]
        public bool IsDisableFriday { get; set; }

        [Parameter]
        public bool IsDisableSaturday { get; set; }

        [Parameter]
        public string Class { get; set; }

        [Parameter]
        public RsDatePickerTypes Type { get; set; }

        [Parameter]
        public Boolean Disabled { get; set; } = false;

        [Parameter]
        public object ItemSource { get; set; }

        /// <summary>
        /// Created once on first render and passed to script in both init and update, so the picker
        /// can call JS_Change_Value.
        /// </summary>
        private DotNetObjectReference<RsDatePicker> DotNet;

        [Parameter]
        public string FrPath { get; set; }

        [Parameter]
        public string ToPath { get; set; }

        [Parameter]
        public DateTime? MinDate { get; set; }

        [Parameter]
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Set on every render; Refresh sends nothing to script until it is true.
        /// </summary>
        private bool IsRender { get; set; }

        public DateTime? _FrDateTime = null;
        [Parameter]
        public DateTime? FrDateTime
        {
            get { return _FrDateTime; }
            set
            {
                // Only a real change calls Refresh, so a parent that re-renders with the same date
                // does not trigger another script call. The setter also runs during parameter
                // setting before the first render, when Refresh skips the script call.
                if (_FrDateTime != value)
                {
                    _FrDateTime = value;
                    Refresh();
                }
            }
        }

        public DateTime? _ToDateTime = null;
        [Parameter]
        public DateTime? ToDateTime
        {
            get { return _ToDateTime; }
            set
            {
                if (_ToDateTime != value)
                {
                    _ToDateTime = value;
                    Refresh();
                }
            }
        }

        [Parameter]
        public EventCallback<RsDatePickerArgs> OnChagned { get; set; }


        /// <summary>
        /// Text shown in the input; typing into the input changes only this text, not FrDateTime or
        /// ToDateTime.
        /// </summary>
        public string _Value = "";

        public string Value
        {
            get { return _Value; }
            set
            {
                _Value = value;

            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", ContainerClass);
            if (!string.IsNullOrEmpty(Title))
            {
                builder.OpenElement(2, "label");
                builder.AddAttribute(3, "for", ID);
                builder.AddAttribute(4, "class", $"{(IsRequired ? "required" : "")} {TitleClass}");
                builder.AddContent(5, Title);
                builder.CloseElement();
            }
            builder.OpenElement(6, "input");
            builder.AddAttribute(7, "class", $"form-control text-center w-fs-12 {_sizeClass} {Class}");
            builder.AddAttribute(8, "data-date-format", "mm-dd");
            // Blazor omits a boolean attribute whose value is false, so readonly and disabled
            // appear only when they are set.
            builder.AddAttribute(9, "readonly", ReadOnly);
            builder.AddAttribute(10, "placeholder", "Pick date rage");
            builder.AddAttribute(11, "disabled", Disabled);
            builder.AddAttribute(12, "id", ID);
            builder.AddAttribute(13, "style", "");
            builder.AddAttribute(14, "value", BindConverter.FormatValue(Value));
            builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Value = value, Value));
            // Marks value as updated by the browser, so Blazor keeps the typed text consistent
            // with Value when diffing.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }

        private void ToValue()
        {
            string dateStr = "";
            if (Type == RsDatePickerTypes.Single)
            {
                // In Single mode the text is "" when there is no start date.
                dateStr = FrDateTime==null? "": FrDateTime?.ToString("yyyy-MM-dd");
            }
            else
            {
                string fr = "";
                string to = "";
                if (FrDateTime != null)
                {
                    fr = FrDateTime?.ToString("yyyy-MM-dd");
                }
                else
                {
                    // In range mode a missing side is filled with today's date, so Value always
                    // holds two dates joined by " - ".
                    fr = DateTime.Now.ToString("yyyy-MM-dd");
                }
                if (ToDateTime != null)
                {
                    to = ToDateTime?.ToString("yyyy-MM-dd");
                }
                else
                {                    
                    to = DateTime.Now.ToString("yyyy-MM-dd");
                }
                dateStr = $"{fr} - {to}";
            }

            Value = dateStr;
        }

        private void ToDate()
        {
            // Splitting on " - " gives one part for a single date and two for a range; any other
            // count leaves both dates unchanged. Each assignment goes through the property setter,
            // so a changed date also calls Refresh.
            string[] arr = Value.Split(new string[] { " - " }, StringSplitOptions.RemoveEmptyEntries);

            if (arr.Length == 1)
            {
                FrDateTime = AppUtil.DateStringToDate(arr[0]);
            }
            else if (arr.Length == 2)
            {
                FrDateTime = AppUtil.DateStringToDate(arr[0]);
                ToDateTime = AppUtil.DateStringToDate(arr[1]);
            }
        }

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
        /// <summary>
        /// Applied on first render only when ControlSize is Small; the StateHasChanged below
        /// renders the input again with it.
        /// </summary>
        private string _smallClass = $"p-0 h-34px";
        private string _sizeClass = "";

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            IsRender = true;
            if (firstRender)
            {
                if (ControlSize == RsControlSize.Small)
                {
                    _sizeClass = _smallClass;
                    StateHasChanged();
                }
                await Task.Delay(0);

                // Has to exist before ReInit, because init passes it to script.
                DotNet = Microsoft.JSInterop.DotNetObjectReference.Create(this);

                ReInit();
            }
        }
        /// <summary>
        /// Declared async void, so callers cannot await it; any exception from building the
        /// arguments or from the script call is caught and dropped.
        /// </summary>
        public async void ReInit()
        {
            try
            {
                var disabledays = new List<int>();
                if (this.IsDisableSunday)
                    disabledays.Add(0);
                if (this.IsDisableMonday)
                    disabledays.Add(1);
                if (this.IsDisableTuesday)
                    disabledays.Add(2);
                if (this.IsDisableWednesday)
                    disabledays.Add(3);
                if (this.IsDisableThursday)
                    disabledays.Add(4);
                if (this.IsDisableFriday)
                    disabledays.Add(5);
                if (this.IsDisableSaturday)
                    disabledays.Add(6);

                // MinDate goes to init as "yyyy-MM-dd" text, or null when unset; Refresh sends it
                // to update as a DateTime instead.
                string minDateStr = MinDate?.ToString("yyyy-MM-dd");
                // Missing dates default to today's date at midnight.
                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsDatePicker.init",
                                         ID,
                                         Type,
                                         DotNet,
                                         "Change_Value",
                                         disabledays.ToArray(),
                                         FrDateTime ?? DateTime.Now.Date,
                                         ToDateTime ?? DateTime.Now.Date,
                                         minDateStr);
            }
            catch (Exception)
            {
            }

        }
        public async void Refresh()
        {
            try
            {
                var disabledays = new List<int>();
                if (this.IsDisableSunday)
                    disabledays.Add(0);
                if (this.IsDisableMonday)
                    disabledays.Add(1);
                if (this.IsDisableTuesday)
                    disabledays.Add(2);
                if (this.IsDisableWednesday)
                    disabledays.Add(3);
                if (this.IsDisableThursday)
                    disabledays.Add(4);
                if (this.IsDisableFriday)
                    disabledays.Add(5);
                if (this.IsDisableSaturday)
                    disabledays.Add(6);

                if (IsRender)
                {
                    // The argument order differs from init: the dates come before the disabled
                    // days, and no callback name is passed, so the script side has to match each
                    // call separately.
                    await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsDatePicker.update",
                                             ID,
                                             Type,
                                             DotNet,
                                             _FrDateTime ?? DateTime.Now.Date,
                                             _ToDateTime ?? DateTime.Now.Date,
                                             disabledays.ToArray(),
                                             MinDate ?? null);
                }
            }
            catch (Exception)
            {
            }

        }

        [JSInvokable("Change_Value")]
        public async Task JS_Change_Value(DateTime startDate, DateTime endDate)
        {
            try
            {
                // ToLocalTime treats a value of unspecified kind as UTC, so dates sent from script
                // are shifted to the local zone of the .NET process. Both setters run even in
                // Single mode, and a changed date is pushed back to script through Refresh.
                FrDateTime = startDate.ToLocalTime();
                ToDateTime = endDate.ToLocalTime();

                // Each path is written only when both ItemSource and that path are set; the two
                // sides are independent.
                if (ItemSource != null && !string.IsNullOrEmpty(FrPath))
                    EntityHelper.SetPropValue(ItemSource, FrPath, FrDateTime);
                if (ItemSource != null && !string.IsNullOrEmpty(ToPath))
                    EntityHelper.SetPropValue(ItemSource, ToPath, ToDateTime);


                if (OnChagned.HasDelegate)
                {
                    await OnChagned.InvokeAsync(new RsDatePickerArgs()
                    {
                        FrDate = FrDateTime,
                        ToDate = ToDateTime
                    });
                }

            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Renders again whether or not the callback succeeded, so the input reflects the
                // current state.
                StateHasChanged();
            }

        }
    }
}
