/*
 * Wraps a Telerik combo box over ItemMaster records and builds its markup by hand, with an
 * optional label above it. OnInitialized composes the CSS class string once. ReadItems answers
 * each read request of the combo box from the in-memory ItemsSource. OnChangeHandler takes each
 * committed selection, writes it into the ItemSource record at Path and raises OnChagned. The
 * selected value lives only in Value, which the combo box updates directly, so callers learn of
 * changes through OnChagned. Clear replaces the list, so later reads come back empty.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using RxMES.Core.Model.MM;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Services;
using Elvavo.RxControls.Data.Entity;
using JalveTec.Common.Services;

namespace JalveTec.RxComponents.Component
{
    public class RsComboBoxIM : RsComponentBase
    {
        [Parameter]
        public JalveTec.RsComponent.RsTextBoxTypes Type { get; set; }
        [Parameter]
        public string ControlClass { get; set; }
        public string _Class { get; set; }
        [Parameter]
        public string Class { get; set; }
        
        [Parameter]
        public string Width { get; set; } = "100%";

        /// <summary>
        /// In-memory list that ReadItems filters by ItemCode or ItemName and then pages; it is also
        /// handed to the combo box as Data.
        /// </summary>
        [Parameter]
        public IEnumerable<ItemMaster> ItemsSource { get; set; }
        /// <summary>
        /// Record that receives the selected value at the property named by Path; when it is null,
        /// only OnChagned is raised.
        /// </summary>
        [Parameter]
        public object ItemSource { get; set; }
        [Parameter]
        public string Path { get; set; }

        [Parameter]
        public Microsoft.AspNetCore.Components.EventCallback<RsSelectArgs> OnChagned { get; set; }

        [Parameter]
        public bool Filterable { get; set; } = true;
        [Parameter]
        public bool UseClear { get; set; } = false;

        [Parameter]
        public string Placeholder { get; set; }

        [Parameter]
        public string TextField { get; set; }
        [Parameter]
        public string ValueField { get; set; }
       
        [Parameter]
        public string BaseClass { get; set; } = "form-control d-flex";
        [Parameter]
        public string PopupHeight { get; set; } = "250px";

        [Parameter]
        public bool Enabled { get; set; } = true;

        public object _Value = null;
        [Parameter]
        public object Value
        {
            get { return _Value; }
            set
            {            
                _Value = value;               
            }
        }
        [Parameter]
        public DropDownScrollMode ScrollMode { get; set; } = DropDownScrollMode.Scrollable;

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


        [Parameter]
        public JalveTec.RsComponent.RsControlStyle ControlStyle { get; set; } = RsControlStyle.Basic;

        private string _normalSize = "w-f-14 f-ns-normal p-2";
        private string _samllSize = "w-f-12 f-ns-normal p-1";
        string LastWord = null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals, so the conditional label block always holds 2
            // to 5 whether or not Title is set, which lets Blazor diff successive renders
            // correctly.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class");
            if (!string.IsNullOrEmpty(Title))
            {
                builder.OpenElement(2, "label");
                builder.AddAttribute(3, "for", ID);
                builder.AddAttribute(4, "class", $"{(IsRequired ? "required" : "")} {TitleClass}");
                builder.AddContent(5, Title);
                builder.CloseElement();
            }
            builder.OpenComponent<TelerikComboBox<ItemMaster, object>>(6);
            builder.AddComponentParameter(7, "Data", ItemsSource);
            builder.AddComponentParameter(8, "OnRead", EventCallback.Factory.Create<ComboBoxReadEventArgs>(this, ReadItems));
            builder.AddComponentParameter(9, "TextField", TextField);
            builder.AddComponentParameter(10, "ValueField", ValueField);
            builder.AddComponentParameter(11, "Id", ID);
            // Telerik uses ItemHeight and PageSize to size and page the list when ScrollMode is
            // Virtual.
            builder.AddComponentParameter(12, "ItemHeight", 50m);
            builder.AddComponentParameter(13, "PageSize", 20);
            // The combo box sends a Contains filter for the typed text; ReadItems replaces it with
            // its own match on code and name.
            builder.AddComponentParameter(14, "FilterOperator", StringFilterOperator.Contains);
            builder.AddComponentParameter(15, "ScrollMode", ScrollMode);
            builder.AddComponentParameter(16, "OnChange", EventCallback.Factory.Create<object>(this, OnChangeHandler));
            builder.AddComponentParameter(17, "Enabled", Enabled);
            builder.AddComponentParameter(18, "Width", Width);
            builder.AddComponentParameter(19, "Class", _Class);
            builder.AddComponentParameter(20, "Filterable", Filterable);
            builder.AddComponentParameter(21, "Value", Value);
            // Writes the pick straight into Value; this component exposes no ValueChanged of its
            // own, so the parent sees selections only through OnChagned.
            builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<object>(this, value => Value = value));
            builder.AddComponentParameter(23, "ValueExpression", (Expression<Func<object>>)(() => Value));
            builder.AddComponentParameter(24, "ComboBoxSettings", (RenderFragment)(settings =>
            {
                settings.OpenComponent<ComboBoxPopupSettings>(25);
                settings.AddComponentParameter(26, "Height", PopupHeight);
                settings.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Runs once, so changing Class, ControlStyle, ControlSize or IsRequired after
        /// initialization does not update _Class. Example: IsRequired true, Solid style, Small size
        /// and Class "x" append " rs-isrequired form-control-solid w-f-12 f-ns-normal p-1 x" to the
        /// base part.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();


            _Class = BaseClass.IsNullOrEmpty("");
            if (IsRequired)
            {
                _Class += $" rs-isrequired";
            }
            if (ControlStyle == RsControlStyle.Solid)
            {
                _Class += $" form-control-solid";
            }
            else if (ControlStyle == RsControlStyle.Transparent)
            {
                _Class += $" form-control-transparent";
            }

            if (ControlSize == RsControlSize.Small)
            {
                _Class += $" {_samllSize}";
            }
            else if (ControlSize == RsControlSize.Normal)
            {
                _Class += $" {_normalSize}";
            }
            // A null Class adds only a trailing space.
            _Class += $" {Class}";
        }
        protected async Task ReadItems(ComboBoxReadEventArgs args)
        {
            await Task.Delay(0);
            // Only the first filter is used, and only when it is a plain FilterDescriptor; a
            // composite first filter casts to null, and the request is then paged with its filters
            // left in place.
            FilterDescriptor filter = args.Request.Filters.FirstOrDefault() as FilterDescriptor;

            if (filter != null)
            {
                string word = (filter.Value as string).IsNullOrEmpty("");
                Trace.WriteLine(LastWord);
               
                // Filters are cleared so ToDataSourceResult does not apply the Contains filter
                // again to TextField alone, since the match below already covers both code and
                // name. For example, typing "ab" keeps an item with code "XAB1" even when
                // TextField points to the name.
                args.Request.Filters.Clear();
               
                // ItemsSource must be non-null here. An item whose ItemCode or ItemName is null
                // also throws.
                var items = ItemsSource.Where(x => x.ItemCode.Contains(word, StringComparison.OrdinalIgnoreCase)
                                         || x.ItemName.Contains(word, StringComparison.OrdinalIgnoreCase)).ToList();

                // The request's sorting and paging still apply, and Total is the number of
                // matches, which the combo box uses for paging.
                var fres = items.ToDataSourceResult(args.Request);
                args.Data = fres.Data;
                args.Total = fres.Total;
                return;
            }
            // With no filter, the whole list is sorted and paged as requested.
            var res = ItemsSource.ToDataSourceResult(args.Request);


            args.Data = res.Data;
            args.Total = res.Total;
        }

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
        /// Holds the last value as text, so a repeated pick of the same value is skipped.
        /// </summary>
        private string lastOnChangeValue { get; set; }
        /// <summary>
        /// Returns its Task, so an exception thrown here is passed back to the combo box.
        /// </summary>
        async Task OnChangeHandler(object item)
        {
            try
            {
                await Task.Delay(0);
                // Drops duplicate change events for the same value, so the bound record is
                // not rewritten and OnChagned is not raised again.
                if (lastOnChangeValue == item?.ToString())
                {
                    return;
                }

                // lastOnChangeValue starts null, so a null selection (a cleared box) made before
                // any pick is dropped as a duplicate. Values compare by their text, so 1 and "1"
                // count as the same.
                lastOnChangeValue = item?.ToString();

                if (ItemSource != null)
                {
                    EntityHelper.SetPropValue(ItemSource, Path, item);
                }


                if (OnChagned.HasDelegate)
                {
                    // Context is the record that was just written, so handlers can read the
                    // updated object.
                    await OnChagned.InvokeAsync(new RsSelectArgs() { Value = item, Context = ItemSource });
                }

            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                
            }

        }
        /// <summary>
        /// Empties the source list; reads show no items until a new list is assigned.
        /// </summary>
        public async Task Clear()
        {
            // Reads after this return no items with Total 0. lastOnChangeValue is not reset, so
            // picking again the value held before Clear is still skipped.
            ItemsSource = Enumerable.Empty<ItemMaster>();
            // InvokeAsync lets Clear be called from outside the renderer's context.
            await InvokeAsync(StateHasChanged);
        }


    }
}
