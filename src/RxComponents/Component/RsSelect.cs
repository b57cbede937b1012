/*
 * Wraps a Telerik drop-down list of TItem items, with an optional label. Each item is shown and
 * selected through TextField and ValueField, and the chosen value is written into the property
 * named by Path on ItemSource. BuildRenderTree binds Value two-way through ValueChanged and
 * ValueExpression. It sends the separate OnChange event to OnChangeHandler, which writes
 * ItemSource when one is set and raises OnChagned with the value and ItemSource. OnInitialized
 * builds _Class once from BaseClass, the required flag, style, size and Class. Clear empties the
 * item list; Refresh asks the captured list to rebind, so it needs a completed first render.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Elvavo.RxControls.Data.Entity;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Services;

namespace JalveTec.RxComponents.Component
{
    public class RsSelect<TItem> : RsComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // The wrapper div takes Class2; Class goes onto the drop-down list through _Class.
            builder.AddAttribute(1, "class", Class2);
            if (!string.IsNullOrEmpty(Title))
            {
                builder.OpenElement(2, "label");
                builder.AddAttribute(3, "for", ID);
                // Yields "required <TitleClass>" when required, otherwise a leading space before
                // TitleClass.
                builder.AddAttribute(4, "class", (IsRequired ? "required" : "") + " " + TitleClass);
                builder.AddContent(5, Title);
                builder.CloseElement();
            }
            // The value type is object, so ValueField may point at a property of any type.
            builder.OpenComponent<TelerikDropDownList<TItem, object>>(6);
            builder.AddAttribute(7, "Data", ItemsSource);
            builder.AddAttribute(8, "TextField", TextField);
            builder.AddAttribute(9, "ValueField", ValueField);
            builder.AddAttribute(10, "Id", ID);
            builder.AddAttribute(11, "PageSize", 50);
            builder.AddAttribute(12, "Height", "20");
            // When filtering is on, items match only if their text starts with the typed text.
            builder.AddAttribute(13, "FilterOperator", StringFilterOperator.StartsWith);
            builder.AddAttribute(14, "ScrollMode", ScrollMode);
            // Only this event reaches ItemSource and the parent; the ValueChanged binding below
            // keeps the local value alone.
            builder.AddAttribute(15, "OnChange", EventCallback.Factory.Create<object>(this, OnChangeHandler));
            builder.AddAttribute(16, "Enabled", Enabled);
            builder.AddAttribute(17, "Width", Width);
            builder.AddAttribute(18, "Class", _Class);
            builder.AddAttribute(19, "Filterable", Filterable);
            builder.AddAttribute(20, "Value", Value);
            // Stores the selection locally so the next render passes it back as Value; it does not
            // touch ItemSource.
            builder.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<object>(this, value => Value = value));
            // Gives the list an expression pointing at Value, the property the binding above
            // updates.
            builder.AddAttribute(22, "ValueExpression", (Expression<Func<object>>)(() => Value));
            // The popup settings child sets the open list's height from PopupHeight, 250px by
            // default.
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<DropDownListPopupSettings>(24);
                content.AddAttribute(25, "Height", PopupHeight);
                content.CloseComponent();
            }));
            // Control is null until the first render captures the list, which Refresh depends on.
            builder.AddComponentReferenceCapture(26, component => Control = (TelerikDropDownList<TItem, object>)component);
            builder.CloseComponent();
            builder.CloseElement();
        }

        [Parameter]
        public RsTextBoxTypes Type { get; set; }

        [Parameter]
        public string ControlClass { get; set; }

        [Parameter]
        public string Width { get; set; } = "100%";
        [Parameter]
        public bool Filterable { get; set; } = true;
        [Parameter]
        public bool UseClear { get; set; } = false;

        [Parameter]
        public string Class { get; set; }
        [Parameter]
        public string BaseClass { get; set; } = "form-control d-flex";

        [Parameter]
        public string Class2 { get; set; } = "";

        [Parameter]
        public string PopupHeight { get; set; } = "250px" ;

        [Parameter]
        public bool Enabled { get; set; } = true;

        [Parameter]
        public IEnumerable<TItem> ItemsSource { get; set; }

        [Parameter]
        public object ItemSource { get; set; }

        [Parameter]
        public string Path { get; set; }

        [Parameter]
        public EventCallback<RsSelectArgs> OnChagned { get; set; }

        [Parameter]
        public string Placeholder { get; set; }

        [Parameter]
        public string TextField { get; set; }

        [Parameter]
        public string ValueField { get; set; }

        private TelerikDropDownList<TItem, object> Control { get; set; }
        public string _Class { get; set; }
        public object _Value;

        [Parameter]
        public object Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
            }
        }

        [Parameter]
        public DropDownScrollMode ScrollMode { get; set; } = DropDownScrollMode.Scrollable;

        [Parameter]
        public RsControlStyle ControlStyle { get; set; } = RsControlStyle.Basic;

        [Inject]
        private AppDataService AppDataSvc { get; set; }
        [Inject]
        private IBlazorDownloadFileService DownFileService { get; set; }
        [Inject]
        private NavigationManager NavManager { get; set; }
        [Inject]
        private CommonJSRuntime JS { get; set; }
        [Inject]
        private IKTTheme KTTheme { get; set; }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Rebuilds _Class from BaseClass each time OnInitialized runs, instead of appending to
            // an earlier value.
            _Class = BaseClass.IsNullOrEmpty("");

            if(IsRequired)
            {
                _Class += " rs-isrequired";
            }

            if (ControlStyle == RsControlStyle.Solid)
            {
                _Class += " form-control-solid";
            }
            else if (ControlStyle == RsControlStyle.Transparent)
            {
                _Class += " form-control-transparent";
            }

            // Small and Normal add their own size classes; any other ControlSize adds none.
            if (ControlSize == RsControlSize.Small)
            {
                _Class += $" {_samllSize}";
            } else if (ControlSize == RsControlSize.Normal)
            {
                _Class += $" {_normalSize}";
            }

            // Class is appended last; when it is null the interpolation adds only a trailing
            // space.
            _Class += $" {Class}";
        }

        string _normalSize = "w-f-14 f-ns-normal p-2";
        string _samllSize = "w-f-12 h-34px w-f-pred";

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await Task.Delay(0);
            }
        }
        public void DataBind()
        {
            
        }

        public void DataUpdate()
        {

        }

        /// <summary>
        /// Forgets the remembered value, so the next change is not compared with an earlier one.
        /// </summary>
        public void LastedValueClear()
        {
            _lastOnChangeValue = null; 
        }

        private string _lastOnChangeValue { get; set; }
        /// <summary>
        /// Returns void, so the event callback cannot await it. Work after the first awaited call
        /// that actually yields finishes on its own.
        /// </summary>
        private async void OnChangeHandler(object item)
        {
            try
            {
                Console.WriteLine("RsSelect OnChangeHandler => Path {0} = Value {1}", Path, item);
                await Task.Delay(0);

                // The comparison uses item as string, which is null for non-string values. A
                // numeric item, for example 5, is therefore stored as null and matches a previous
                // null. The match only logs, and processing continues either way.
                if (_lastOnChangeValue == item as string)
                {
                    // 마지막값과 같은상태
                    Console.WriteLine("RsSelect LastValue {0} = Value {1}", _lastOnChangeValue, item);
                }
                _lastOnChangeValue = item as string;


                // With no ItemSource the value is only logged, but the parent is still notified
                // below.
                if (ItemSource != null)
                {
                    EntityHelper.SetPropValue(ItemSource, Path, item);
                    Console.WriteLine("RsSelect Path {0} = Value {1}", Path, item);
                }
                else
                {
                    
                    Console.WriteLine("RsSelect ItemSource is null {0} = Value {1}", Path, item);
                }

                if (OnChagned.HasDelegate)
                {
                    // The parent receives the raw selected value and the bound object, under the
                    // name Context.
                    await OnChagned.InvokeAsync(new RsSelectArgs
                    {
                        Value = item,
                        Context = ItemSource
                    });
                }
            }
            catch (Exception ex)
            {
                // Logs the path, value and message, then rethrows with the original stack.
                Console.WriteLine("RsSelect Error {2} null {0} = Value {1}", Path, item, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Sets the list to null and re-renders through InvokeAsync so it can be called from
        /// outside the renderer's context. A later parent render that passes ItemsSource again
        /// replaces the null.
        /// </summary>
        public async Task Clear()
        {
            ItemsSource = null;
            await InvokeAsync(StateHasChanged);
        }
        public void Refresh()
        {
            // Throws if called before the first render, because Control is not yet set.
            Control.Rebind();
        }
    }
}
