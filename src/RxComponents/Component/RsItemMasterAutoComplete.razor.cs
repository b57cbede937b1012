/*
 * Renders a labelled Telerik autocomplete over an in-memory list of ItemMaster records and filters
 * that list itself by item code or item name. OnInitialized builds the CSS class string once.
 * BuildRenderTree passes ItemsSource, _Value and the handlers to the control, and ReadItems
 * answers each data request by matching the typed word before the Telerik data-source extension
 * pages or sorts the matches. Typed text flows back into _Value, and a committed value is written
 * into ItemSource at Path by OnChangeHandler before OnChagned is raised.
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

    public class RsItemMasterAutoComplete : RsComponentBase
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
        /// Holds the text shown in the box; it is set by the Value parameter and by each
        /// ValueChanged from the control, and read by DataUpdate.
        /// </summary>
        private string _Value = null;

        private string LastWord = null;


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers, including those inside the templates, are fixed literals that
            // Blazor uses to diff frames between renders, so added frames need new unique numbers.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class");
            // The label is emitted only when Title is non-empty; its for attribute points at ID,
            // and IsRequired puts a required class in front of TitleClass.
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
            // OnRead is set as well, so the suggestions listed are whatever ReadItems places in
            // args.Data.
            builder.AddAttribute(8, "Data", ItemsSource);
            // ValueField names the ItemMaster property whose text goes into the box when a
            // suggestion is picked, ItemCode by default.
            builder.AddAttribute(9, "ValueField", ValueField);
            builder.AddAttribute(10, "Filterable", true);
            builder.AddAttribute(11, "Placeholder", "");
            builder.AddAttribute(12, "ClearButton", true);
            // MinLength 0 lets the popup ask for data while the box is still empty, which reaches
            // the no-filter branch of ReadItems.
            builder.AddAttribute(13, "MinLength", 0);
            builder.AddAttribute(14, "OnRead", EventCallback.Factory.Create<AutoCompleteReadEventArgs>(this, ReadItems));
            builder.AddAttribute(15, "OnClose", EventCallback.Factory.Create<AutoCompleteCloseEventArgs>(this, OnCloseEventHandler));
            builder.AddAttribute(16, "OnChange", EventCallback.Factory.Create<object>(this, OnChangeHandler));
            builder.AddAttribute(17, "Width", "100%");
            builder.AddAttribute(18, "Value", _Value);
            // Only stores the typed text in _Value; ItemSource is written later, in
            // OnChangeHandler.
            builder.AddAttribute(19, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _Value = value));
            builder.AddAttribute(20, "ValueExpression", (Expression<Func<string>>)(() => _Value));
            // Each suggestion shows the code in square brackets followed by the name, e.g.
            // "[A100]" then "Bolt".
            builder.AddAttribute(21, "ItemTemplate", (RenderFragment<ItemMaster>)(item => itemBuilder =>
            {
                itemBuilder.OpenElement(22, "div");
                itemBuilder.OpenElement(23, "span");
                itemBuilder.AddContent(24, "[");
                itemBuilder.AddContent(25, item.ItemCode);
                itemBuilder.AddContent(26, "]");
                itemBuilder.CloseElement();
                itemBuilder.AddMarkupContent(27, "\r\n");
                itemBuilder.OpenElement(28, "span");
                itemBuilder.AddAttribute(29, "class", "ms-2");
                itemBuilder.AddContent(30, item.ItemName);
                itemBuilder.CloseElement();
                itemBuilder.CloseElement();
            }));
            // Shown in the popup when ReadItems returns no matches.
            builder.AddAttribute(31, "NoDataTemplate", (RenderFragment)(emptyBuilder =>
            {
                emptyBuilder.AddMarkupContent(32, "<span>데이터를 찾을 수 없습니다.</span>");
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }


        protected override void OnInitialized()
        {
            base.OnInitialized();

            // _Class is built once by appending fragments; for example, IsRequired true, Solid
            // style, Small size and Class "x" append " rs-isrequired form-control-solid w-f-12
            // f-ns-normal p-1 x". Later changes to these parameters do not alter it.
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

            // A null Class still appends a single space, because concatenating null yields an
            // empty string.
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
            // Only the first descriptor is read; a composite filter does not cast to
            // FilterDescriptor, so it falls through to the unfiltered branch.
            var filter = args.Request.Filters.FirstOrDefault() as FilterDescriptor;
            if (filter != null)
            {
                string word = filter.Value as string;
                // A repeated search word is traced once, but still answered with its items.
                if (LastWord != word)
                {
                    LastWord = word;
                    Trace.WriteLine(LastWord);
                }
                // The control's own filter is removed so ToDataSourceResult does not narrow the
                // wider code-or-name match again, while the request's paging and sorting still
                // apply.
                args.Request.Filters.Clear();

                // Case-insensitive substring match on either field, so typing "bol" finds both
                // code "BOL-1" and name "Anchor Bolt".
                List<ItemMaster> items = this.ItemsSource.Where(x => x.ItemCode.Contains(word, StringComparison.OrdinalIgnoreCase)
                                                                   || x.ItemName.Contains(word, StringComparison.OrdinalIgnoreCase)
                                                                    ).ToList();

                var fres = items.AsEnumerable().ToDataSourceResult(args.Request);
                args.Data = fres.Data;

                return;
            }


            // With no filter, the whole ItemsSource is returned, shaped only by any paging or
            // sorting the request carries.
            var res = ItemsSource.AsEnumerable().ToDataSourceResult(args.Request);
            args.Data = res.Data;

            // Resetting LastWord means the next search is traced even when it repeats the word
            // typed before the filter was cleared.
            LastWord = null;
        }

        public void DataBind()
        {

        }


        [Parameter] public bool Filterable { get; set; } = true;
        [Parameter] public bool UseClear { get; set; } = false;
        [Parameter] public string ValueField { get; set; } = "ItemCode";
        [Parameter] public string BaseClass { get; set; } = "form-control d-flex ";

        [Parameter] public IEnumerable<ItemMaster> ItemsSource { get; set; }
        [Parameter] public string PopupHeight { get; set; } = "250px";
        [Parameter] public bool Enabled { get; set; } = true;

        [Parameter]
        public DropDownScrollMode ScrollMode { get; set; } = DropDownScrollMode.Scrollable;

        [Parameter]
        public RsControlStyle ControlStyle { get; set; } = RsControlStyle.Basic;


        /// <summary>
        /// Writes the current _Value, not the item argument, to ItemSource at Path; the finally
        /// block re-renders even when ItemSource is null and the method returns early.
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
            // An empty ItemsSource leaves nothing to show, so a later read finds no items.
            ItemsSource = Enumerable.Empty<ItemMaster>();
            // InvokeAsync runs the re-render on the component's dispatcher, so Clear can be
            // awaited from outside a render; a later parent render that passes ItemsSource
            // replaces the empty list.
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
        /// Raised by the control when the value is committed. It writes the raw value to ItemSource
        /// at Path, then notifies listeners. An exception rethrown here goes back to the caller
        /// through the returned Task.
        /// </summary>
        async Task OnChangeHandler(object val)
        {
            try
            {
                await Task.Delay(0);

                // value is null when val is not a string, so listeners then get Text null while
                // ItemSource still receives the raw val.
                var value = val as string;
                if (ItemSource != null)
                {
                    this.ItemSource.SetPropValue(Path, val);
                }


                // Raised only after ItemSource has been updated, so a listener reading ItemSource
                // already sees the new value.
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
        /// Reads and writes _Value directly, so a parent render that passes Value replaces whatever
        /// the user has typed.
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
