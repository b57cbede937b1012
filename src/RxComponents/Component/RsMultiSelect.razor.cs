/*
 * Wraps a Telerik multi-select over TItem, with object values and a title label that is always
 * rendered. The selected values live in the list behind Value, which the multi-select replaces
 * through ValueChanged. Each committed change goes to _OnChanged. It writes the selection into
 * ItemSource at Path, raises OnChagned with empty arguments, and re-renders.
 */
using BlazorDownloadFile;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;

using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using JalveTec.Common.AppCommon;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;
using Elvavo.RxControls.Data.Entity;
using JalveTec.Services;

namespace JalveTec.RxComponents.Component
{
    public class RsMultiSelect<TItem> : RsComponentBase
    {

        [Inject]
        private AppDataService AppDataSvc { get; set; } = null;

        [Inject]
        private IBlazorDownloadFileService DownFileService { get; set; } = null;

        [Inject]
        private NavigationManager NavManager { get; set; } = null;

        [Inject]
        private CommonJSRuntime JS { get; set; } = null;

        [Inject]
        private IKTTheme KTTheme { get; set; } = null;

        [Parameter]
        public JalveTec.RsComponent.RsTextBoxTypes Type { get; set; }
        [Parameter]
        public IEnumerable<TItem> ItemsSource { get; set; }

        [Parameter]
        public object ItemSource { get; set; }

        [Parameter]
        public string Path { get; set; }

        [Parameter]
        public bool Enabled { get; set; }

        [Parameter]
        public EventCallback<RsTextBoxArgs> OnChagned { get; set; }

        [Parameter]
        public string Placeholder { get; set; }
        [Parameter]
        public string TextField { get; set; }
        [Parameter]
        public string ValueField { get; set; }

        /// <summary>
        /// Backing list for Value. ValueChanged replaces the whole list rather than editing it in
        /// place.
        /// </summary>
        public List<object> _Value;
        [Parameter]
        public List<object> Value { get { return _Value; } set { _Value = value; } }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class");

            // Unlike the autocomplete, the label is rendered even when Title is empty.
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "for", ID);
            builder.AddAttribute(4, "class", (IsRequired ? "required" : "") + "  form-label");
            builder.AddContent(5, Title);
            builder.CloseElement();

            builder.AddMarkupContent(6, "\r\n    ");

            // Values are typed as object, so ValueField may name a property of any type and its
            // values still fit the List<object> binding.
            builder.OpenComponent<TelerikMultiSelect<TItem, object>>(7);
            builder.AddComponentParameter(8, "Data", ItemsSource);
            builder.AddComponentParameter(9, "TextField", TextField);
            builder.AddComponentParameter(10, "ValueField", ValueField);
            // Virtual scrolling needs a fixed row height and a page size: here, rows are 30 pixels
            // high and 20 items are loaded per page.
            builder.AddComponentParameter(11, "ItemHeight", 30m);
            builder.AddComponentParameter(12, "PageSize", 20);
            // Filtering keeps items whose text contains the typed text anywhere. For example, "ab"
            // matches "Cabinet".
            builder.AddComponentParameter(13, "FilterOperator", StringFilterOperator.Contains);
            builder.AddComponentParameter(14, "ScrollMode", DropDownScrollMode.Virtual);
            builder.AddComponentParameter(15, "OnChange", EventCallback.Factory.Create<object>(this, _OnChanged));
            builder.AddComponentParameter(16, "Enabled", Enabled);
            builder.AddComponentParameter(17, "Class", "searchCombo2 ");
            builder.AddComponentParameter(18, "Filterable", true);
            builder.AddComponentParameter(19, "Value", Value);
            builder.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<List<object>>(this, value => Value = value));
            builder.AddComponentParameter(21, "ValueExpression", (Expression<Func<List<object>>>)(() => Value));
            builder.CloseComponent();

            builder.CloseElement();
        }

        protected override void OnInitialized()
        {

        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender == true)
            {
                await Task.Delay(1000);
            }
        }
        public void DataBind()
        {
        }
        public void DataUpdate()
        {
        }



        /// <summary>
        /// Writes the value from OnChange into ItemSource at Path, then raises OnChagned. The
        /// RsTextBoxArgs it sends carry no text, so handlers have to read the selection elsewhere.
        /// The finally block re-renders even when SetPropValue throws, and the exception is
        /// rethrown.
        /// </summary>
        private async void _OnChanged(object item)
        {
            try
            {
                await Task.Delay(0);
                if(ItemSource != null)
                {
                    ItemSource.SetPropValue(Path, item);
                }
                if(OnChagned.HasDelegate)
                {
                    await OnChagned.InvokeAsync(new RsTextBoxArgs { });
                }
                
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                StateHasChanged();
            }
        }

    }
}
