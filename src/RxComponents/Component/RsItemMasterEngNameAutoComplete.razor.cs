/*
 * Renders a labelled Telerik autocomplete over an in-memory list of ItemMaster records and
 * searches it by ItemAttr01 alone. Each suggestion shows the spec, name and ItemAttr01, and the
 * picked value is ItemAttr01 by default. OnInitialized composes the CSS class once,
 * BuildRenderTree wires ItemsSource, _Value and the handlers into the control, and ReadItems
 * supplies the suggestion list on every data request. A committed value goes into ItemSource at
 * Path through OnChangeHandler, after which OnChagned is raised with the text.
 */
using System.Diagnostics;
using System.Linq.Expressions;
using System.Net.Http.Json;
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using RxMES.Core.Model.MM;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Services;
using Elvavo.RxControls.Data.Entity;

namespace JalveTec.RxComponents.Component
{

    public class RsItemMasterEngNameAutoComplete : RsComponentBase
    {
        [Inject] AppDataService AppDataSvc { get; set; } = null;
        [Inject] private IBlazorDownloadFileService DownFileService { get; set; } = null;
        [Inject] NavigationManager NavManager { get; set; } = null;
        [Inject] CommonJSRuntime JS { get; set; } = null;
        [Inject] private IKTTheme KTTheme { get; set; } = null;

        [Parameter] public RsTextBoxTypes Type { get; set; }

        [Parameter] public string ControlClass { get; set; } = null;

        [Parameter] public string Width { get; set; } = "100%";

        public string _Class { get; set; } = null;

        [Parameter] public string Class { get; set; } = null;

        /// <summary>
        /// Text currently in the box, shared by the Value parameter, the ValueChanged callback and
        /// DataUpdate.
        /// </summary>
        private string _Value = null;

        /// <summary>
        /// Remembers the filter word last written to Trace across ReadItems calls.
        /// </summary>
        private string LastWord = null;


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // All frame sequence numbers, those in the templates included, stay fixed literals for
            // Blazor's diffing; the NoDataTemplate continues at 35 after the three-span item
            // template.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class");
            // No label is written for an empty Title; otherwise it targets ID and gains a required
            // class when IsRequired is set.
            if (!string.IsNullOrEmpty(Title))
            {
                builder.OpenElement(2, "label");
                builder.AddAttribute(3, "for", ID);
                builder.AddAttribute(4, "class", (IsRequired ? "required" : "") + " " + TitleClass);
                builder.AddContent(5, Title);
                builder.CloseElement();
            }

            builder.OpenComponent<TelerikAutoComplete<ItemMaster>>(6);
            builder.AddAttribute(7, "Class", _Class);
            // Because OnRead is also supplied, the listed suggestions come from args.Data set in
            // ReadItems.
            builder.AddAttribute(8, "Data", ItemsSource);
            // Defaults to ItemAttr01, so choosing a suggestion places that attribute's text in the
            // box.
            builder.AddAttribute(9, "ValueField", ValueField);
            builder.AddAttribute(10, "Filterable", true);
            builder.AddAttribute(11, "Placeholder", "");
            builder.AddAttribute(12, "ClearButton", true);
            // With MinLength 0 the popup can open on an empty box, which ReadItems serves through
            // its unfiltered branch.
            builder.AddAttribute(13, "MinLength", 0);
            builder.AddAttribute(14, "OnRead", EventCallback.Factory.Create<AutoCompleteReadEventArgs>(this, ReadItems));
            builder.AddAttribute(15, "OnClose", EventCallback.Factory.Create<AutoCompleteCloseEventArgs>(this, OnCloseEventHandler));
            builder.AddAttribute(16, "OnChange", EventCallback.Factory.Create<object>(this, OnChangeHandler));
            builder.AddAttribute(17, "Width", "100%");
            builder.AddAttribute(18, "Value", _Value);
            // Keeps _Value in step with typing only; nothing is written to ItemSource until
            // OnChangeHandler runs.
            builder.AddAttribute(19, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _Value = value));
            builder.AddAttribute(20, "ValueExpression", (Expression<Func<string>>)(() => _Value));
            // A row renders as spec in brackets, then name, then ItemAttr01, e.g. "[M8x20]",
            // "Bolt", "Hex bolt".
            builder.AddAttribute(21, "ItemTemplate", (RenderFragment<ItemMaster>)(item => itemBuilder =>
            {
                itemBuilder.OpenElement(22, "div");
                itemBuilder.OpenElement(23, "span");
                itemBuilder.AddContent(24, "[");
                itemBuilder.AddContent(25, item.ItemSpec);
                itemBuilder.AddContent(26, "]");
                itemBuilder.CloseElement();
                itemBuilder.AddMarkupContent(27, "\r\n");
                itemBuilder.OpenElement(28, "span");
                itemBuilder.AddAttribute(29, "class", "ms-2");
                itemBuilder.AddContent(30, item.ItemName);
                itemBuilder.CloseElement();
                itemBuilder.AddMarkupContent(31, "\r\n");
                itemBuilder.OpenElement(32, "span");
                itemBuilder.AddAttribute(33, "class", "ms-2");
                itemBuilder.AddContent(34, item.ItemAttr01);
                itemBuilder.CloseElement();
                itemBuilder.CloseElement();
            }));
            // Displayed when the filtered list is empty.
            builder.AddAttribute(35, "NoDataTemplate", (RenderFragment)(emptyBuilder =>
            {
                emptyBuilder.AddMarkupContent(36, "<span>데이터를 찾을 수 없습니다.</span>");
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }


        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Fragments are appended once at initialization; with IsRequired false, Transparent
            // style, Normal size and Class null the tail is " form-control-transparent w-f-14
            // f-ns-normal p-2 ".
            _Class = BaseClass.IsNullOrEmpty("");

            if (IsRequired == true)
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

            if (ControlSize == RsControlSize.Small)
            {
                _Class += " " + this._samllSize;
            }
            else if (ControlSize == RsControlSize.Normal)
            {
                _Class += " " + this._normalSize;
            }

            // Appended last; a null Class contributes just the separating space.
            _Class += " " + Class;
        }

        private string _normalSize = "w-f-14 f-ns-normal p-2";
        private string _samllSize = "w-f-12 f-ns-normal p-1";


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
            // Reads only the first descriptor; a composite filter is not a FilterDescriptor and so
            // gets the full unfiltered list.
            var filter = args.Request.Filters.FirstOrDefault() as FilterDescriptor;
            if (filter != null)
            {
                string word = filter.Value as string;
                // The same word as the previous request is traced once, but still answered with
                // its items.
                if (LastWord != word)
                {
                    LastWord = word;
                    Trace.WriteLine(LastWord);
                }
                // The request's own filter is dropped so ToDataSourceResult keeps the ItemAttr01
                // matches below instead of refiltering them by the control's operator; paging and
                // sorting remain.
                args.Request.Filters.Clear();

                // Only items whose ItemAttr01 passes HasValue reach the Contains test, which
                // ignores case; typing "hex" matches "Hex bolt" and "Flat HEX nut".
                List<ItemMaster> items = this.ItemsSource.Where(x => x.ItemAttr01.HasValue() == true && x.ItemAttr01.Contains(word, StringComparison.OrdinalIgnoreCase)).ToList();

                var fres = items.AsEnumerable().ToDataSourceResult(args.Request);
                args.Data = fres.Data;

                return;
            }


            // An empty box yields every item in ItemsSource, shaped by whatever paging or sorting
            // the request holds.
            var res = ItemsSource.AsEnumerable().ToDataSourceResult(args.Request);
            args.Data = res.Data;

            // Clearing LastWord lets a repeat of the previous search word be traced again after the
            // box has been emptied.
            LastWord = null;
        }

        public void DataBind()
        {

        }


        [Parameter] public bool Filterable { get; set; } = true;
        [Parameter] public bool UseClear { get; set; } = false;
        [Parameter] public string ValueField { get; set; } = "ItemAttr01";
        [Parameter] public string BaseClass { get; set; } = "form-control d-flex ";

        [Parameter] public IEnumerable<ItemMaster> ItemsSource { get; set; }
        [Parameter] public string PopupHeight { get; set; } = "250px";
        [Parameter] public bool Enabled { get; set; } = true;

        [Parameter]
        public DropDownScrollMode ScrollMode { get; set; } = DropDownScrollMode.Scrollable;

        [Parameter]
        public RsControlStyle ControlStyle { get; set; } = RsControlStyle.Basic;


        /// <summary>
        /// Stores _Value, not the item passed in, into ItemSource at Path; the finally re-render
        /// runs even when ItemSource is null and the method returns early.
        /// </summary>
        public void DataUpdate(ItemMaster item)
        {
            try
            {
                if (ItemSource == null) return;

                this.ItemSource.SetPropValue(Path, _Value);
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


        private string lastOnChangeValue { get; set; }
        public async Task Clear()
        {
            // Once ItemsSource is empty, a later read finds no items until a new source is supplied.
            ItemsSource = Enumerable.Empty<ItemMaster>();
            // Re-renders through the component's dispatcher so Clear can be awaited from outside;
            // a parent render that passes ItemsSource again restores a list.
            await InvokeAsync(StateHasChanged);
        }


        /// <summary>
        /// Popup Close
        /// </summary>
        /// <param name="args"></param>
        void OnCloseEventHandler(AutoCompleteCloseEventArgs args)
        {

        }




        /// <summary>
        /// Fires on commit: it writes val to ItemSource at Path and then raises OnChagned with the
        /// text. A rethrown exception goes back to the caller through the returned Task.
        /// </summary>
        async Task OnChangeHandler(object val)
        {
            try
            {
                await Task.Delay(0);

                // A non-string val leaves value null, so OnChagned sees Text null while ItemSource
                // still gets the raw object.
                var value = val as string;
                if (ItemSource != null)
                {
                    this.ItemSource.SetPropValue(Path, val);
                }


                // Listeners are notified only after ItemSource holds the new value.
                if (OnChagned.HasDelegate == true)
                {
                    await OnChagned.InvokeAsync(new RsTextBoxArgs() { Text = value });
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

        [Parameter] public object ItemSource { get; set; }
        [Parameter] public string Path { get; set; }
        [Parameter] public EventCallback<RsTextBoxArgs> OnChagned { get; set; }

        [Parameter] public string Placeholder { get; set; }
        [Parameter] public string TextField { get; set; }

        /// <summary>
        /// Backed directly by _Value, so a value passed by the parent overwrites text the user has
        /// typed.
        /// </summary>
        [Parameter]
        public string Value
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




    }
}
