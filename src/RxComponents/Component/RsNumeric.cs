/*
 * Renders a numeric input for a value of type TItem, with an optional bold label, and copies each
 * edit into the property named by Path on ItemSource. BuildRenderTree puts a div around the
 * optional label and a Telerik numeric text box, and passes the stored _Value and the step, min,
 * format and class settings to it. OnInitialized builds the CSS class string _Class once. Later
 * changes to IsRequired, ControlStyle, ControlSize, ID or Class therefore do not reach the
 * rendered class. An edit goes from the box to ValueChanged, which writes the property, stores the
 * value, raises OnChagned with the value and ItemSource, and re-renders.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor.Components;
using Elvavo.RxControls.Data.Entity;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Services;

namespace JalveTec.RxComponents.Component
{
    public class RsNumeric<TItem> : RsComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", ContainerClass);
            if (!string.IsNullOrEmpty(Title))
            {
                builder.OpenElement(2, "label");
                builder.AddAttribute(3, "for", ID);
                // Gives "required form-label" when required; otherwise the class is " form-label"
                // with a leading space, which browsers ignore.
                builder.AddAttribute(4, "class", (IsRequired ? "required" : "") + " form-label");
                builder.AddAttribute(5, "style", "font-weight:bold");
                builder.AddContent(6, Title);
                builder.CloseElement();
            }
            builder.OpenComponent<TelerikNumericTextBox<TItem>>(7);
            builder.AddAttribute(8, "Enabled", Enabled);
            builder.AddAttribute(9, "Decimals", DecimalLength);
            builder.AddAttribute(10, "Placeholder", "");
            // Passes the backing field, which always holds what the Value getter returns.
            builder.AddAttribute(11, "Value", _Value);
            builder.AddAttribute(12, "Step", Step);
            builder.AddAttribute(13, "Min", Min);
            builder.AddAttribute(14, "ShowSpinButtons", Arrows);
            // Every edit in the box runs ValueChanged; the TItem it returns is not used by the
            // callback.
            builder.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<TItem>(this, async (TItem v) => await ValueChanged(v)));
            builder.AddAttribute(16, "Format", Format);
            builder.AddAttribute(17, "Class", _Class);
            // Max is passed only when the parent sets it; its default (0 for a number type) would
            // cap every value.
            if (!EqualityComparer<TItem>.Default.Equals(Max, default))
                builder.AddAttribute(18, "Max", Max);
            // Keeps the rendered box in Control, reassigned whenever the renderer captures the
            // reference.
            builder.AddComponentReferenceCapture(19, component => Control = (TelerikNumericTextBox<TItem>)component);
            builder.CloseComponent();
            builder.CloseElement();
        }

        [Parameter]
        public RsTextBoxTypes Type { get; set; }
        [Parameter]
        public bool Enabled { get; set; } = true;

        [Parameter]
        public string Format { get; set; }
        [Parameter]
        public string ContainerClass { get; set; }


        [Parameter]
        public string Class { get; set; } = "w-f-14 f-ns-normal";

        [Parameter]
        public string AddClass { get; set; } = "";

        [Parameter]
        public int DecimalLength { get; set; } = 0;
        [Parameter]
        public bool Arrows { get; set; }

        /// <summary>
        /// Starts with the base classes and a trailing space; OnInitialized appends the style,
        /// size, ID marker and Class after it.
        /// </summary>
        public string _Class = "form-control d-flex text-end ";

        [Parameter]
        public object ItemSource { get; set; }

        [Parameter]
        public string Path { get; set; }

        [Parameter]
        public TItem Step { get; set; }

        [Parameter]
        public TItem Min { get; set; }

        [Parameter]
        public TItem Max { get; set; }


        [Parameter]
        public EventCallback<RsNumericArgs> OnChagned { get; set; }

        [Parameter]
        public string Placeholder { get; set; }

        [Parameter]
        public TItem Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // Stores the value only when it differs under the default comparer, so assigning
                // an equal value does nothing.
                if (!EqualityComparer<TItem>.Default.Equals(_Value, value))
                    _Value = value;
            }
        }
        [Parameter]
        public string TextField { get; set; }
        [Parameter]
        public string ValueField { get; set; }

        public TItem _Value = default(TItem);

        private TelerikNumericTextBox<TItem> Control { get; set; }
        [Parameter]
        public RsControlStyle ControlStyle { get; set; } = RsControlStyle.Solid;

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

        /// <summary>
        /// The class pieces are appended in a fixed order: required, style, size, then the ID
        /// marker and Class. A Basic style or a non-Small size adds nothing for its step.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            if (IsRequired)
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

            if(ControlSize == RsControlSize.Small)
            {
                // The doubled space only separates class names and does not change the result.
                _Class += "  p-2";
            }

            // The "R-" marker is a class of its own, for example "form-control-solid R-qty w-f-14 f-ns-normal".
            _Class += " R-" + ID + " "+Class;
        }
        public void DataBind()
        {
        }

        public void DataUpdate()
        {

        }

        /// <summary>
        /// Writes the property first and then casts to TItem. An item of another type therefore
        /// leaves the property written but throws before _Value or the parent are updated.
        /// </summary>
        private async Task<TItem> OnChanged(object item)
        {
            try
            {
                // Task.Delay(0) returns an already completed task, so execution continues without
                // yielding.
                await Task.Delay(0);

                EntityHelper.SetPropValue(ItemSource, Path, item);
                _Value = (TItem)item;

                if (OnChagned.HasDelegate)
                {
                    await OnChagned.InvokeAsync(new RsNumericArgs
                    {
                        Value = item,
                        ItemSource = ItemSource
                    });
                }

                // Returns the stored value, which is the cast item at this point.
                return Value;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Re-renders whether the steps above succeeded or the exception was rethrown.
                StateHasChanged();
            }
        }
        private async Task<TItem> ValueChanged(TItem item)
        {
            try
            {
                await Task.Delay(0);

                // The property on ItemSource is written before the local value, so the parent's
                // object already holds the new number when OnChagned runs.
                EntityHelper.SetPropValue(ItemSource, Path, item);
                // Goes through the setter, so an equal value leaves _Value untouched; _Value still
                // ends up equal to item.
                Value = item;

                if (OnChagned.HasDelegate)
                {
                    // The event carries _Value, which equals item after the assignment above.
                    await OnChagned.InvokeAsync(new RsNumericArgs
                    {
                        Value = _Value,
                        ItemSource = ItemSource
                    });
                }


                return item;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Re-renders so the box shows the stored value, even when the parent callback
                // threw.
                StateHasChanged();
            }
        }

        private async Task FocusInput()
        {
            await Task.Delay(0);
        }
    }
}
