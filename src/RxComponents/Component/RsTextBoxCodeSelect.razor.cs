/*
 * A Blazor component that renders a text box above a paged, single-select grid of code rows,
 * followed by an RsWindow. The text is loaded from a property of ItemSource named by Path after
 * the first render, and written back to it through DataUpdate. The grid's rows come from a master
 * list, Old_Items, which DataBind(list) or Search fills. Pressing Enter copies into CodeItems the
 * master rows whose name and value contain the text. Clicking a row hands it to OnSaved. The field
 * _Value is shared by the binding and the filtering.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using RxMES.Core;
using RxMES.Core.Model.System;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Elvavo.RxControls.Data.Entity;
using JalveTec.Common;
using JalveTec.RsComponent;
using JalveTec.Common.AppCommon;
using JalveTec.Services;

namespace JalveTec.RxComponents.Component
{
    public class RsTextBoxCodeSelect : RsComponentBase
    {
        public class ViewModel { 

        }

        /// <summary>
        /// One grid row, holding a code value, its display name, a remark and an optional source
        /// object in Item.
        /// </summary>
        public class CodeViewModel
        {
            public string CodeName { get; set; }
            public string CodeValue { get; set; }
            public string Remark { get; set; }
            public object Item {  get; set; }
            /// <summary>
            /// Joins the name and the value with a space, so a search can match either one. For
            /// example, name "Bolt" and value "B01" give "Bolt B01". Anything assigned to this
            /// property is discarded.
            /// </summary>
            public string SearchText { get{ return this.CodeName + " " + CodeValue; } set { } }
        }


    
        [Parameter] public RsTextBoxTypes Type { get; set; } = RsTextBoxTypes.TelerikTextBox;
        [Parameter] public string NumericType { get; set; }

        /// <summary>
        /// Together with Path, names the object and property that the text is bound to. TargetType
        /// is resolved only when both are set at initialization.
        /// </summary>
        [Parameter] public object ItemSource { get; set; }
        [Parameter] public string Path { get; set; }

        [Parameter] public bool Readonly { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public EventCallback<RsTextBoxArgs> OnChagned { get; set; }
        [Parameter] public EventCallback<CodeViewModel> OnSaved { get; set; }
        [Parameter] public EventCallback<RsTextBoxArgs> OnKeydown { get; set; }
        [Parameter] public int DebounceDelay { get; set; } = 300;
        [Parameter] public string Class { get; set; } = "w-f-14 f-ns-normal";
        [Parameter] public string ContainerClass { get; set; } = "fv-row mb-8";
        private string _Class { get; set; } = "form-control";
        [Parameter] public object Tag { get; set; }
        [Parameter] public string Placeholder { get; set; }
        [Parameter] public RsControlStyle ControlStyle { get; set; } = RsControlStyle.Basic;

        /// <summary>
        /// A read passes the stored text through Converter with the bound property's type, so it
        /// needs TargetType, which is set only when ItemSource and Path were given at
        /// initialization. A write stores the string form of the value.
        /// </summary>
        [Parameter]
        public object Value
        {
            get { return _Value.Converter(TargetType.PropertyType); }
            set { _Value = Convert.ToString(value); }
        }
        /// <summary>
        /// The text currently shown. The render reads it; the text box, DataUpdate and Search write
        /// it; the Enter filter and Search use it as the search word.
        /// </summary>
        public string _Value = "";

        [Parameter]
        public int DecimalLength { get; set; }

        [Inject] private AppDataService AppDataSvc { get; set; } = null;
        [Inject] private BlazorDownloadFile.IBlazorDownloadFileService DownFileService { get; set; } = null;
        [Inject] private NavigationManager NavManager { get; set; } = null;
        [Inject] private Common.Services.CommonJSRuntime JS { get; set; } = null;
        [Inject] private _keenthemes.IKTTheme KTTheme { get; set; } = null;

        private PropertyInfo TargetType { get; set; }

        private RsGrid<CodeViewModel> Grid1 { get; set; }
        private ObservableCollection<CodeViewModel> CodeItems { get; set; } = new ObservableCollection<CodeViewModel>();
        private ObservableCollection<CodeViewModel> SelectedItems { get; set; } = new ObservableCollection<CodeViewModel>();

        /// <summary>
        /// Three grid columns in this order: code value (150 wide), name (250 wide) and remark,
        /// which is given no width.
        /// </summary>
        private List<EntityFieldDetail> GridColumns { get; set; } = new List<EntityFieldDetail>() {
                new EntityFieldDetail()
                {
                    ColumnName = "CodeValue",
                    FieldName = "CodeValue",
                    Gc_Type = "Text",
                    Gc_Align = "Left",
                    Gc_Width = 150
                }, new EntityFieldDetail()
                {
                    ColumnName = "CodeName",
                    FieldName = "CodeName",
                    Gc_Type = "Text",
                    Gc_Align = "Left",
                    Gc_Width = 250
                }, new EntityFieldDetail()
                {
                    ColumnName = "Remark",
                    FieldName = "Remark",
                    Gc_Type = "Text",
                    Gc_Align = "Left"
                }
            };

        /// <summary>
        /// A Type of Textbox renders a plain input. A Type of TelerikTextBox renders a Telerik box
        /// whose ValueChanged goes through JS_Change_Value, so its edits reach ItemSource at once.
        /// Any other Type renders no input in this tree.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", ContainerClass);
            if (!string.IsNullOrEmpty(Title))
            {
                builder.OpenElement(2, "label");
                builder.AddAttribute(3, "for", ID);
                builder.AddAttribute(4, "class", (IsRequired ? "required" : "") + " " + TitleClass);
                builder.AddContent(5, Title);
                builder.CloseElement();
            }
            if (Type == RsTextBoxTypes.Textbox)
            {
                builder.OpenElement(6, "input");
                builder.AddAttribute(7, "type", "text");
                builder.AddAttribute(8, "id", ID);
                builder.AddAttribute(9, "name", ID);
                builder.AddAttribute(10, "class", _Class);
                builder.AddAttribute(11, "autocomplete", "off");
                builder.AddAttribute(12, "readonly", Readonly);
                builder.AddAttribute(13, "placeholder", Placeholder);
                builder.AddAttribute(14, "value", BindConverter.FormatValue(_Value));
                // The binder only sets _Value. Text typed into the plain input reaches ItemSource
                // only when DataUpdate is called.
                builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _Value = value, _Value));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            else if (Type == RsTextBoxTypes.TelerikTextBox)
            {
                builder.OpenElement(16, "span");
                // Both keypress and keydown go to KeyHandlerTb; Enter filters on the keydown only.
                builder.AddAttribute(17, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyHandlerTb));
                builder.AddAttribute(18, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyHandlerTb));
                builder.OpenComponent<TelerikTextBox>(19);
                builder.AddComponentParameter(20, "Enabled", Enabled);
                builder.AddComponentParameter(21, "Class", _Class);
                builder.AddComponentParameter(22, "Value", _Value);
                builder.AddComponentParameter(23, "DebounceDelay", DebounceDelay);
                builder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, JS_Change_Value));
                builder.AddComponentParameter(25, "ReadOnly", Readonly);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            // The grid sits outside the container div. It shows CodeItems 20 rows per page, and a
            // row click goes to OnRowClicked.
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "card");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "card-body");
            builder.OpenComponent<RsGrid<CodeViewModel>>(30);
            builder.AddComponentParameter(31, "PageSize", 20);
            builder.AddComponentParameter(32, "OnRowClick", new Action<CodeViewModel>(OnRowClicked));
            builder.AddComponentParameter(33, "IsPageable", true);
            builder.AddComponentParameter(34, "RowHeight", 18);
            builder.AddComponentParameter(35, "SelectionMode", GridSelectionMode.Single);
            builder.AddComponentParameter(36, "ColumnsSource", GridColumns);
            builder.AddComponentParameter(37, "FilterMode", GridFilterMode.None);
            builder.AddComponentParameter(38, "SelectedItems", SelectedItems);
            builder.AddComponentParameter(39, "ItemsSource", CodeItems);
            // Keeps a reference to the rendered grid in Grid1.
            builder.AddComponentReferenceCapture(40, grid => Grid1 = (RsGrid<CodeViewModel>)grid);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<RsWindow>(42);
            builder.AddAttribute(43, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(44, "<div class=\"card\"><div class=\"card-body\"></div></div>");
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // _Class is built by appending once, in this order: base class, required marker,
            // style, readonly look, then the caller's Class. For example, Solid with Readonly and
            // the default Class gives "form-control form-control-solid form-control-transparent
            // w-f-14 f-ns-normal". OnInitialized runs once per instance, so later changes to these
            // parameters do not rebuild it.
            if (IsRequired) { _Class += " rs-isrequired"; }
            if (ControlStyle == RsControlStyle.Solid) _Class += " form-control-solid";
            else if (ControlStyle == RsControlStyle.Transparent) _Class += " form-control-transparent";
            if (Readonly) _Class += " form-control-transparent"; // readonly인 경우

            _Class += " " + Class;
            if (ItemSource != null && !string.IsNullOrEmpty(Path))
                this.TargetType = EntityHelper.GetProp(ItemSource, Path);
        }

        /// <summary>
        /// On the first render only, passes the script's RsTextbox.init the ID, the Type name, a
        /// .NET reference and the callback name "Change_Value", so the script can call
        /// JS_Change_Value. It then loads the initial text with DataBind().
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                var dotNetReference = DotNetObjectReference.Create(this);

                var parttern = "";
                if(Type == RsTextBoxTypes.Numeric)
                    parttern = $"^\\d*(\\.\\d{{0,{DecimalLength}}})?$";

                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsTextbox.init", this.ID, this.Type.ToString(), dotNetReference, "Change_Value", parttern);

                DataBind();
            }
        }

        /// <summary>
        /// Reads the property at Path on ItemSource, stores its string form through the Value
        /// setter and re-renders. Nothing changes when ItemSource is null.
        /// </summary>
        public void DataBind()
        {
            try
            {
                if (ItemSource == null) return;
                Value = Convert.ToString(EntityHelper.GetPropValue(ItemSource, Path)); // 화면에 출력하기 위해
                StateHasChanged();
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        //  화면 데이터 -> 소스
        public void DataUpdate()
        {
            try
            {
                if (ItemSource == null) return;
                // Numeric text is converted to the property's type. NumericType "Decimal" then
                // forces a decimal, and a null result is replaced by zero converted to that type
                // before it is stored.
                if (this.Type == RsTextBoxTypes.Numeric)
                {
                    var p_info = EntityHelper.GetProp(ItemSource, Path);
                    var val = _Value.Converter(p_info.PropertyType);
                    if (this.NumericType == "Decimal") { val = Convert.ToDecimal(val); }
                    if (val == null) { val = (0).Converter(p_info.PropertyType); }
                    EntityHelper.SetPropValue(ItemSource, Path, val);
                }
                else
                {
                    // Other types store the raw string, so the bound property must accept a
                    // string.
                    EntityHelper.SetPropValue(ItemSource, Path, _Value);
                }
            }
            catch (Exception ex)
            {
                throw;
            } finally
            {
                // Re-renders even when the setter throws; the exception still reaches the caller.
                StateHasChanged();
            }          
        }


        /// <summary>
        /// Reached from script under the name "Change_Value" and from the Telerik box's
        /// ValueChanged. _Value must be set before DataUpdate, which reads it, so OnChagned
        /// handlers see ItemSource already updated and receive the raw text.
        /// </summary>
        [JSInvokable("Change_Value")]
        public async Task JS_Change_Value(string val)
        {
            try
            {
                await Task.Delay(0);

                _Value = val; // 값을 채우고 DataUpate 메소드 호출
                DataUpdate();

                if (OnChagned.HasDelegate)
                {
                    await OnChagned.InvokeAsync(new RsTextBoxArgs { Text = val });
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                StateHasChanged();
            }
        }


        /// <summary>
        /// Reached from script under the name "Keydown". Only forwards the text to OnKeydown; it
        /// leaves _Value and ItemSource untouched.
        /// </summary>
        [JSInvokable("Keydown")]
        public async Task JS_KeyDown(string val)
        {
            try
            {
                await Task.Delay(0);

                if (OnKeydown.HasDelegate)
                {
                    await OnKeydown.InvokeAsync(new RsTextBoxArgs { Text = val });
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                StateHasChanged();
            }
        }

        /// <summary>
        /// Fills both the shown grid and the list used for filtering, replacing what an earlier
        /// call put there.
        /// </summary>
        public void DataBind(List<CodeViewModel> items)
        {
            CodeItems.Clear();
            Old_Items.Clear();
            // The same row instances go into both lists. A null list throws at the foreach, after
            // both lists have already been cleared.
            foreach (var c in items) 
            { 
                CodeItems.Add(c);
                Old_Items.Add(c);
            }
                
        }

        private async Task KeyHandlerTb(KeyboardEventArgs e)
        {
            if (e.Key.Equals("Enter") && e.Type != "keypress")
            {
                // The text box hands its text on DebounceDelay after the last keystroke; waiting as
                // long lets text typed just before Enter reach _Value first.
                await Task.Delay(DebounceDelay);
                CodeItems.Clear();
                // Empty text restores every master row. Otherwise the match is a case-sensitive
                // ordinal substring test on SearchText, so "B0" keeps "Bolt B01" but "b0" does
                // not.
                if(_Value== "")
                {
                    foreach(var c in Old_Items) CodeItems.Add(c);
                }
                else
                {
                    var search_items = Old_Items.Where(x => x.SearchText.Contains(_Value));
                    foreach (var c in search_items.ToList()) CodeItems.Add(c);
                }
                StateHasChanged();
            }
        }

        /// <summary>
        /// The master list that filters draw from; CodeItems holds only the subset currently shown.
        /// </summary>
        private ObservableCollection<CodeViewModel> Old_Items = new ObservableCollection<CodeViewModel>();
        /// <summary>
        /// Rebuilds the master list from AppCommon.AppMD.ItemMasters, mapping item name to CodeName
        /// and item code to CodeValue, with no Remark or Item. It then filters the same way as
        /// Enter. An empty word keeps every row, since every string contains ""; a null word makes
        /// Contains throw.
        /// </summary>
        public void Search( string word)
        {
            this._Value = word;
            var itemMasters = AppCommon.AppMD.ItemMasters;
            Old_Items.Clear();
            foreach (var item in itemMasters)
            {
                Old_Items.Add(new CodeViewModel() { CodeName = item.ItemName, CodeValue = item.ItemCode });
            }
            CodeItems.Clear();
            var search_items = Old_Items.Where(x => x.SearchText.Contains(_Value));
            foreach (var c in search_items.ToList()) CodeItems.Add(c);

            StateHasChanged();
        }
        /// <summary>
        /// A null argument is ignored. A non-null argument that is not a CodeViewModel becomes null
        /// through "as", and that null is still passed to OnSaved. Neither _Value nor ItemSource is
        /// changed here.
        /// </summary>
        private async void OnRowClicked(object args)
        {
            if (args != null)
            {
                var item = args as CodeViewModel;
                if (OnSaved.HasDelegate) await OnSaved.InvokeAsync(item);
            }                
        }

    }
}
