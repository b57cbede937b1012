/*
 * Wraps a Telerik AutoComplete over a list of Equipment, with an optional label above it.
 * OnInitialized builds the input's CSS class once from BaseClass, IsRequired, ControlStyle,
 * ControlSize and Class. As the user types, ReadItems filters ItemsSource in memory by EquipName
 * and hands the matches back to the AutoComplete. The typed value is held in _Value through
 * two-way binding. When a change is committed, OnChangeHandler writes the value into ItemSource at
 * Path and raises OnChagned. Clear drops ItemsSource, so later reads return no items.
 */
using System.Linq.Expressions;

using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using RxMES.Core.Model.MM;
using RxMES.Core.Model.PM;

using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;

using Elvavo.RxControls.Data.Entity;
using Elvavo.RxEntityFramework;

using JalveTec.Common.Services;
using JalveTec.RxComponents._keenthemes;
using JalveTec.RsComponent;
using JalveTec.Services;


namespace JalveTec.RxComponents.Component
{
    public class RsEquipmentAutoComplete : RsComponentBase
    {
        private string _normalSize = @"w-f-14 f-ns-normal p-2";
        private string _samllSize = @"w-f-12 f-ns-normal p-1";

        [Parameter]
        public RsTextBoxTypes Type { get; set; }

        [Parameter]
        public string ControlClass { get; set; }

        public string _Class { get; set; }

        [Parameter]
        public string Class { get; set; }


        [Parameter]
        public string Width { get; set; } = "100%";



        [Parameter]
        public IEnumerable<Equipment> ItemsSource { get; set; }

        [Parameter]
        public object ItemSource { get; set; }


        [Parameter]
        public string Path { get; set; }

        [Parameter]
        public EventCallback<RsTextBoxArgs> OnChagned { get; set; }


        [Parameter]
        public bool Filterable { get; set; } = true;

        [Parameter]
        public bool UseClear { get; set; } = false;

        [Parameter]
        public string Placeholder { get; set; }

        [Parameter]
        public string ValueField { get; set; } = "EquipName";

        [Parameter]
        public string TextField { get; set; }

        [Parameter]
        public string BaseClass { get; set; } = "form-control d-flex ";

        [Parameter]
        public string PopupHeight { get; set; } = "250px";

        [Parameter]
        public bool Enabled { get; set; } = true;

        [Parameter]
        public DropDownScrollMode ScrollMode { get; set; } = DropDownScrollMode.Scrollable;


        /// <summary>
        /// Only stores the incoming value; BuildRenderTree binds _Value to the AutoComplete, so
        /// text typed by the user also lands here through ValueChanged.
        /// </summary>
        [Parameter]
        public string Value
        {
            get => _Value;
            set
            {
                _Value = value;
            }
        }

        private string _Value;

        [Inject]
        AppDataService AppDataSvc { get; set; } = null;

        [Inject]
        IBlazorDownloadFileService DownFileService { get; set; } = null;

        [Inject]
        NavigationManager NavManager { get; set; } = null;

        [Inject]
        CommonJSRuntime JS { get; set; } = null;

        [Inject]
        IKTTheme KTTheme { get; set; } = null;
        [Parameter]
        public JalveTec.RsComponent.RsControlStyle ControlStyle { get; set; } = JalveTec.RsComponent.RsControlStyle.Basic;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class");

            if (!string.IsNullOrEmpty(Title))
            {
                builder.OpenElement(2, "label");
                builder.AddAttribute(3, "for", ID);
                builder.AddAttribute(4, "class", (IsRequired ? "required" : "") + " " + TitleClass);
                builder.AddContent(5, Title);
                builder.CloseElement();
            }

            // Filterable, Placeholder and ShowClearButton are passed as literals, so the
            // Filterable, Placeholder and UseClear parameters have no effect on the AutoComplete.
            builder.OpenComponent<TelerikAutoComplete<Equipment>>(6);
            builder.AddAttribute(7, "Class", _Class);
            builder.AddAttribute(8, "Data", ItemsSource);
            builder.AddAttribute(9, "ValueField", ValueField);
            builder.AddAttribute(10, "Filterable", true);
            builder.AddAttribute(11, "Placeholder", "");
            builder.AddAttribute(12, "ShowClearButton", true);
            // No debounce, so ReadItems runs on every keystroke.
            builder.AddAttribute(13, "DebounceDelay", 0);
            builder.AddAttribute(14, "OnRead", EventCallback.Factory.Create<AutoCompleteReadEventArgs>(this, ReadItems));
            builder.AddAttribute(15, "OnClose", EventCallback.Factory.Create<AutoCompleteCloseEventArgs>(this, OnCloseEventHandler));
            builder.AddAttribute(16, "OnChange", EventCallback.Factory.Create<object>(this, OnChangeHandler));
            builder.AddAttribute(17, "Width", "100%");
            // Value, ValueChanged and ValueExpression together make the AutoComplete read and
            // write _Value directly, without a round trip through the parent.
            builder.AddAttribute(18, "Value", _Value);
            builder.AddAttribute(19, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _Value = value));
            builder.AddAttribute(20, "ValueExpression", (Expression<Func<string>>)(() => _Value));
            // Each suggestion shows only EquipName, matching the default ValueField.
            builder.AddAttribute(21, "ItemTemplate", (RenderFragment<Equipment>)(equipment => itemBuilder =>
            {
                itemBuilder.OpenElement(22, "div");
                itemBuilder.OpenElement(23, "span");
                itemBuilder.AddContent(24, equipment.EquipName);
                itemBuilder.CloseElement();
                itemBuilder.CloseElement();
            }));
            builder.AddAttribute(25, "NoDataTemplate", (RenderFragment)(noDataBuilder =>
            {
                noDataBuilder.AddMarkupContent(26, "<span>데이터를 찾을 수 없습니다.</span>");
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// _Class is built only here, so later changes to Class, ControlStyle or ControlSize are
        /// not reflected. For example, with the default BaseClass, IsRequired true, Solid, Small
        /// and Class "x", it becomes "form-control d-flex  rs-isrequired form-control-solid w-f-12
        /// f-ns-normal p-1 x".
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            _Class = BaseClass.IsNullOrEmpty("");
            if (IsRequired)
            {
                _Class += @" rs-isrequired";
            }

            if (ControlStyle == JalveTec.RsComponent.RsControlStyle.Solid)
            {
                _Class += " form-control-solid";
            }
            else if (ControlStyle == JalveTec.RsComponent.RsControlStyle.Transparent)
            {
                _Class += " form-control-transparent";
            }

            if (ControlSize == RsControlSize.Small)
            {
                _Class += @" " + _samllSize;
            }
            else if (ControlSize == RsControlSize.Normal)
            {
                _Class += @" " + _normalSize;
            }
            _Class += @" " + Class;


        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await Task.Delay(0);

            }

        }


        #region Event Handler...
        /// <summary>
        /// Holds the word from the previous filtered read, used only to decide whether to trace the
        /// new word.
        /// </summary>
        string LastWord = null;
        /// <summary>
        /// A null ItemsSource, for example after Clear, gives an empty list. Otherwise only the
        /// first filter in the request is used, and it is treated as the typed word.
        /// </summary>
        protected async Task ReadItems(AutoCompleteReadEventArgs args)
        {
            await Task.Delay(0);

            if (ItemsSource == null)
            {
                args.Data = Enumerable.Empty<Equipment>();
                return;
            }

            var filter = args.Request.Filters.FirstOrDefault() as FilterDescriptor;

            if (filter != null)
            {
                var word = filter.Value as string;

                // When the word matches the last search, it is not traced again, but args.Data is
                // still set.
                if (LastWord != word)
                {
                    LastWord = word;
                    System.Diagnostics.Trace.WriteLine(LastWord);
                }

                // The Telerik filter is removed before ToDataSourceResult, so only the
                // case-insensitive Contains below decides matches. For example, "pmp" matches an
                // EquipName of "PMP-01". Paging and sorting left in the request still apply.
                args.Request.Filters.Clear();

                var items = ItemsSource.Where(x => x.EquipName.Contains(word, StringComparison.OrdinalIgnoreCase)).ToList();

                var fres = items.ToDataSourceResult(args.Request);

                args.Data = fres.Data;
            }
            else
            {
                // With no filter in the request, for example when the box is empty, the whole
                // ItemsSource is passed through the request unchanged.
                var res = ItemsSource.ToDataSourceResult(args.Request);
                args.Data = res.Data;

                // Resetting LastWord means the next typed word is always traced again, even if
                // it equals the previous one.
                LastWord = null;
            }
        }

        public void DataBind()
        {

        }
        /// <summary>
        /// Writes the current _Value into ItemSource at Path. StateHasChanged runs in the finally
        /// block, so it runs even on the early return for a null ItemSource and when SetPropValue
        /// throws.
        /// </summary>
        public void DataUpdate(ItemMaster item)
        {
            try
            {

                if (ItemSource == null)
                    return;

                ItemSource.SetPropValue(Path, _Value);
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                StateHasChanged();
            }
        }

        private string lastOnChangeValue { get; set; }

        /// <summary>
        /// 데이터 소스를 Clear한다.
        /// </summary>
        /// <returns></returns>
        public async Task Clear()
        {
            // Setting ItemsSource to null makes ReadItems return an empty list until a new source
            // is supplied. InvokeAsync lets Clear be called from outside the renderer's context.
            ItemsSource = null;
            await InvokeAsync(StateHasChanged);
        }

        private void OnCloseEventHandler(AutoCompleteCloseEventArgs args)
        {
        }

        /// <summary>
        /// Returns its Task, so an exception rethrown here is returned to the AutoComplete that
        /// raised the change.
        /// </summary>
        private async Task OnChangeHandler(object val)
        {
            try
            {
                await Task.Delay(0);
                // A value that is not a string gives a null Text in OnChagned, while ItemSource
                // still receives the raw value.
                string _tVal = val as string;
                if (ItemSource != null)
                {
                    // ItemSource is updated before OnChagned is invoked, so a handler already sees
                    // the new value at Path.
                    ItemSource.SetPropValue(Path, val);
                }

                if (OnChagned.HasDelegate)
                {
                    await OnChagned.InvokeAsync(new RsTextBoxArgs() { Text = _tVal });
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                throw;
            }
            finally
            {
            }
        }


        #endregion
    }
}
