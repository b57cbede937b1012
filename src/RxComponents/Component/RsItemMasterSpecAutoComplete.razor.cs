/*
 * Shows an autocomplete over ItemMaster records, with an optional title label, that matches typed
 * text against each record's ItemSpec. BuildRenderTree hands the Telerik autocomplete an OnRead
 * callback. ReadItems answers it by filtering ItemsSource in memory with a case-insensitive
 * substring test, then lets ToDataSourceResult apply what is left of the request. The chosen text
 * is kept in _Value through ValueChanged. OnChangeHandler writes it into ItemSource at Path with
 * SetPropValue and raises OnChagned. The CSS class string is built once in OnInitialized, so later
 * changes to BaseClass, ControlStyle, ControlSize or Class do not reach the rendered control.
 */
using BlazorDownloadFile;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using RxMES.Core.Model.MM;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq.Expressions;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;
using JalveTec.Common.AppCommon;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;
using Elvavo.RxControls.Data.Entity;
using JalveTec.Services;

namespace JalveTec.RxComponents.Component
{
    public class RsItemMasterSpecAutoComplete : RsComponentBase
    {
    #pragma warning disable CA1002 // Do not expose generic lists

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
        public string ControlClass { get; set; }
        /// <summary>
        /// Class string given to the autocomplete. It is composed once in OnInitialized from the
        /// base class, the required flag, the style, the size and Class.
        /// </summary>
        public string _Class { get; set; }
        [Parameter]
        public string Class { get; set; }

        [Parameter]
        public IEnumerable<ItemMaster> ItemsSource { get; set; }

        [Parameter]
        public object ItemSource { get; set; }

        [Parameter]
        public string Path { get; set; }

        [Parameter]
        public string Width { get; set; } = "100%";


        [Parameter]
        public bool Filterable { get; set; } = true;

        [Parameter]
        public bool UseClear { get; set; } = false;

        /// <summary>
        /// With the default, the text written to _Value and passed on change is the chosen item's
        /// ItemSpec.
        /// </summary>
        [Parameter]
        public string ValueField { get; set; } = "ItemSpec";

        [Parameter]
        public string BaseClass { get; set; } = "form-control d-flex ";

        [Parameter]
        public string PopupHeight { get; set; } = "250px";


        [Parameter]
        public bool Enabled { get; set; } = true;

        [Parameter]
        public DropDownScrollMode ScrollMode { get; set; } = DropDownScrollMode.Scrollable;

        [Parameter]
        public RsControlStyle ControlStyle { get; set; } = RsControlStyle.Basic;

        [Parameter]
        public EventCallback<RsTextBoxArgs> OnChagned { get; set; }

        [Parameter]
        public string Placeholder { get; set; }
        [Parameter]
        public string TextField { get; set; }

        /// <summary>
        /// Holds the bound text. ValueChanged assigns it directly, so typing does not notify the
        /// parent through a Value binding; the parent only learns of a change through
        /// OnChangeHandler.
        /// </summary>
        private string _Value = null;
        [Parameter]
        public string Value { get { return _Value; } set { _Value = value; } }

        /// <summary>
        /// Size class sets. OnInitialized appends one of them according to ControlSize.
        /// </summary>
        private string _normalSize = "w-f-14 f-ns-normal p-2";
        private string _samllSize = "w-f-12 f-ns-normal p-1";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class");
            // The label is rendered only when Title has text. Its "for" points at ID, and
            // TitleClass follows the optional "required" class.
            if (!string.IsNullOrEmpty(Title))
            {
                builder.OpenElement(2, "label");
                builder.AddAttribute(3, "for", ID);
                builder.AddAttribute(4, "class", (IsRequired ? "required" : "") + " " + TitleClass);
                builder.AddContent(5, Title);
                builder.CloseElement();
            }

            builder.OpenComponent<TelerikAutoComplete<ItemMaster>>(6);
            builder.AddComponentParameter(7, "Class", _Class);
            builder.AddComponentParameter(8, "Data", ItemsSource);
            builder.AddComponentParameter(9, "ValueField", ValueField);
            builder.AddComponentParameter(10, "Filterable", true);
            builder.AddComponentParameter(11, "Placeholder", "");
            builder.AddComponentParameter(12, "ShowClearButton", true);
            builder.AddComponentParameter(13, "DebounceDelay", 0);
            // Suggestions come from ReadItems through OnRead. DebounceDelay is 0, so reads are
            // requested as the user types, without a pause.
            builder.AddComponentParameter(14, "OnRead", EventCallback.Factory.Create<AutoCompleteReadEventArgs>(this, ReadItems));
            builder.AddComponentParameter(15, "OnClose", EventCallback.Factory.Create<AutoCompleteCloseEventArgs>(this, OnCloseEventHandler));
            builder.AddComponentParameter(16, "OnChange", EventCallback.Factory.Create<object>(this, OnChangeHandler));
            builder.AddComponentParameter(17, "Width", "100%");
            builder.AddComponentParameter(18, "Value", _Value);
            builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _Value = value));
            // ValueExpression points at _Value, which gives the binding a model expression that
            // matches the field ValueChanged writes.
            builder.AddComponentParameter(20, "ValueExpression", (Expression<Func<string>>)(() => _Value));
            // Each suggestion renders as the spec in brackets followed by the name and ItemAttr01.
            // For example, spec "A-10" and name "Bolt" show as "[A-10] Bolt" followed by the
            // attribute.
            builder.AddComponentParameter(21, "ItemTemplate", (RenderFragment<ItemMaster>)(item => itemBuilder =>
            {
                itemBuilder.OpenElement(22, "div");

                itemBuilder.OpenElement(23, "span");
                itemBuilder.AddContent(24, "[");
                itemBuilder.AddContent(25, item.ItemSpec);
                itemBuilder.AddContent(26, "]");
                itemBuilder.CloseElement();

                itemBuilder.AddMarkupContent(27, "\r\n                    ");

                itemBuilder.OpenElement(28, "span");
                itemBuilder.AddAttribute(29, "class", "ms-2");
                itemBuilder.AddContent(30, item.ItemName);
                itemBuilder.CloseElement();

                itemBuilder.AddMarkupContent(31, "\r\n                    ");

                itemBuilder.OpenElement(32, "span");
                itemBuilder.AddAttribute(33, "class", "ms-2");
                itemBuilder.AddContent(34, item.ItemAttr01);
                itemBuilder.CloseElement();

                itemBuilder.CloseElement();
            }));
            // Fixed markup shown when a read returns no items, for example after Clear has emptied
            // ItemsSource.
            builder.AddComponentParameter(35, "NoDataTemplate", (RenderFragment)(noDataBuilder =>
            {
                noDataBuilder.AddMarkupContent(36, "<span>데이터를 찾을 수 없습니다.</span>");
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Element Class string setting 
            _Class = BaseClass.IsNullOrEmpty("");
            if (this.IsRequired)
                _Class += " rs-isrequired";

            // Style and size each add at most one class. For example, Solid with Normal appends "
            // form-control-solid" and then " w-f-14 f-ns-normal p-2".
            if (this.ControlStyle == RsControlStyle.Solid)
                _Class += " form-control-solid";
            else if (this.ControlStyle == RsControlStyle.Transparent)
                _Class += " form-control-transparent";

            if (this.ControlSize == RsControlSize.Small)
                _Class += " " + _samllSize;
            else if (this.ControlSize == RsControlSize.Normal)
                _Class += " " + _normalSize;

            // Class is appended last with a leading space. When it is null, only a trailing space
            // is added.
            _Class += " " + this.Class;
        }

        /// <summary>
        /// The last filter word written to Trace. It lets repeated reads with the same word skip
        /// the trace line.
        /// </summary>
        private string? LastWord = null;
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender == true)
            {
                await Task.Delay(0);
            }
        }

        protected async Task ReadItems(AutoCompleteReadEventArgs args)
        {
            await Task.Delay(0);

            // Only the first filter is inspected, and only when it is a plain FilterDescriptor.
            // Any other request takes the unfiltered branch.
            if (args.Request.Filters.FirstOrDefault() is FilterDescriptor filter)
            {
                var word = filter.Value as string;
                // The same word as the previous read is traced once, but still gets its result.
                if (LastWord != word)
                {
                    LastWord = word;
                    Trace.WriteLine(LastWord);
                }
                
                // The request's own filters are removed so ToDataSourceResult does not filter a
                // second time. The ItemSpec substring match below replaces that filter, while
                // paging and sorting from the request still apply.
                args.Request.Filters.Clear();

                // Items with no ItemSpec are skipped. For example, the word "bo" keeps "BOLT-3"
                // and "ELBOW-1" because the comparison ignores case.
                var items = new List<ItemMaster>(
                    ItemsSource.Where(x => x.ItemSpec.HasValue() && x.ItemSpec.Contains(word, StringComparison.OrdinalIgnoreCase)).ToList());
                var fres = items.ToDataSourceResult(args.Request);

                args.Data = fres.Data;

                // Returns early so LastWord survives until the next read.
                return;
            }
            else
            {
                // With no usable filter, the whole ItemsSource goes through the request unchanged.
                var res = ItemsSource.ToDataSourceResult(args.Request);
                
                args.Data = res.Data;
            }

            // Resetting here means a word typed again after an unfiltered read is traced again.
            LastWord = null;
        }

        private string? lastOnChangeValue { get; set; }
        public async Task Clear()
        {
            // Replaces the source with an empty sequence and re-renders, so following reads return
            // nothing. A later parameter update from the parent sets ItemsSource again.
            this.ItemsSource = Enumerable.Empty<ItemMaster>();
            await InvokeAsync(StateHasChanged);
        }


        public void DataBind()
        {

        }
        /// <summary>
        /// Copies the current _Value into ItemSource at Path. The finally block re-renders even
        /// when SetPropValue throws, and the exception is rethrown to the caller.
        /// </summary>
        public void DataUpdate(ItemMaster item)
        {
            try
            {
                if (ItemSource != null)
                    ItemSource.SetPropValue(Path, _Value);

            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                StateHasChanged();
            }
        }

        private void OnCloseEventHandler(AutoCompleteCloseEventArgs args)
        {
        }
        /// <summary>
        /// Runs when the autocomplete commits a value. It writes val into ItemSource at Path, then
        /// raises OnChagned with val as text, or with null text when val is not a string. Failures
        /// are traced by message and rethrown.
        /// </summary>
        private async Task OnChangeHandler(object val)
        {
            try
            {
                await Task.Delay(0);
                var text = val as string;
                if (ItemSource != null)
                {
                    ItemSource.SetPropValue(Path, val);
                }
                    
                if (this.OnChagned.HasDelegate)
                {
                    await OnChagned.InvokeAsync(new RsTextBoxArgs { Text = text });
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                throw;
            }
            finally
            {
            }
        }

#pragma warning restore CA1002 // Do not expose generic lists
    }
}
