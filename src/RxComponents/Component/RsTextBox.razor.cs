/*
 * A Blazor input component that renders one editor chosen by Type: a text box, password box,
 * textarea, number box, HTML textarea, Telerik text box, masked box or one of two time pickers.
 * Text lives in _Value and a time in _DtValue. When ItemSource and Path are set, DataBind reads
 * the bound property into the component after the first render, and DataUpdate writes edits back,
 * converting them for the numeric and time kinds. On first render the script function
 * RsTextbox.init receives ID, the kind, a .NET reference and, for Numeric, a regex pattern. The
 * JSInvokable methods Change_Value, Keydown, keyup and Cancel are the entry points script can call
 * through that reference.
 */
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Telerik.Blazor.Components;
using Elvavo.RxControls.Data.Entity;
using JalveTec.Common;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.Services;

namespace JalveTec.RxComponents.Component
{
    /// <summary>
    /// ID, Title, TitleClass, IsRequired and ControlSize come from RsComponentBase and drive the
    /// label, the element ids and the size classes.
    /// </summary>
    public class RsTextbox : RsComponentBase
    {

        #region Prop(Parameter ) :
        [Parameter] public RsTextBoxTypes Type { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;
        /// <summary>
        /// Applied as maxlength to the input kinds and handed to the Telerik text box as int?; the
        /// Html textarea ignores it and uses a fixed 128.
        /// </summary>
        [Parameter] public int MaxLength { get; set; } = 50;
        /// <summary>
        /// Appended after the generated classes, but in CleanMode it becomes the whole class list.
        /// </summary>
        [Parameter] public string Class { get; set; } = "";          // 스타일: w-100 w-50 w-25
        [Parameter] public string ContainerClass { get; set; } = "fv-row mb-8";

        /// <summary>
        /// Compared exactly against "Decimal" and "Int" in DataUpdate; any other value keeps
        /// whatever the property-type conversion produced.
        /// </summary>
        [Parameter] public string NumericType { get; set; }          // Type == Numeric 인 경우: 값타입 ("Decimal", "Int") 
        /// <summary>
        /// Rendered only as the step attribute of the Numeric number input.
        /// </summary>
        [Parameter] public decimal Step { get; set; } = 1000;        // Type == Numeric 인 경우: Step (증감치)
        [Parameter] public object? ItemSource { get; set; }
        [Parameter] public string? Path { get; set; }
        [Parameter] public bool Readonly { get; set; }

        /// <summary>
        /// Built once in OnInitialized, so later changes to Class, ControlStyle, Readonly or
        /// IsRequired do not rebuild it.
        /// </summary>
        private string _Class { get; set; } = "form-control";

        /// <summary>
        /// Holds the text for every kind except the time pickers; onchange binders, Telerik
        /// ValueChanged and the script callbacks all write here.
        /// </summary>
        private string _Value = "";
        [Parameter] public RsControlStyle ControlStyle { get; set; } = RsControlStyle.Basic;

        /// <summary>
        /// Raised by JS_Change_Value and the two time-picker handlers with the new text.
        /// </summary>
        [Parameter] public EventCallback<RsTextBoxArgs> OnChagned { get; set; }
        [Parameter] public EventCallback<RsTextBoxArgs> OnKeydown { get; set; }
        [Parameter] public EventCallback<RsTextBoxArgs> OnKeyup { get; set; }
        /// <summary>
        /// Passed only to the Telerik text box and the masked box.
        /// </summary>
        [Parameter] public int DebounceDelay { get; set; }
        [Parameter] public object? Tag { get; set; }
        [Parameter] public string Placeholder { get; set; }
        /// <summary>
        /// Sets how many fractional digits the Numeric regex allows. For example, 2 gives
        /// ^\d*(\.\d{0,2})?$, which accepts "12.34" and rejects "12.345"; 0 still allows a trailing
        /// dot such as "12.".
        /// </summary>
        [Parameter] public int DecimalLength { get; set; } = 0;

        [Parameter] public bool CleanMode { get; set; } = false;
        /// <summary>
        /// The setter sends a DateTime to _DtValue and anything else through Convert.ToString, so
        /// setting 5 stores "5" and null stores an empty string. The getter converts the text to
        /// the bound property's type, or to string when TargetType is unset.
        /// </summary>
        [Parameter]
        public object? Value
        {
            get
            {
                if (_Value is DateTime)
                {
                    return _DtValue;
                }
                else if (_Value is int)
                {
                    return _Value.ToString();
                }
                else
                    return _Value.Converter(TargetType?.PropertyType ?? typeof(string));
            }
            set
            {
                if (value is DateTime)
                {
                    _DtValue = (DateTime)value;
                }
                else
                {
                    _Value = Convert.ToString(value);
                }
            }
        }

        /// <summary>
        /// Set only in OnInitialized when both ItemSource and Path are present; otherwise null, and
        /// the Value getter falls back to string.
        /// </summary>
        private PropertyInfo TargetType { get; set; }

        #region - Component
        /// <summary>
        /// Stays DateTime.MinValue until DataBind or a time picker supplies a value; the time
        /// pickers render it directly.
        /// </summary>
        private DateTime _DtValue;
        /// <summary>
        /// Created on the first OnAfterRenderAsync and reused afterwards, so script keeps a single
        /// reference to this instance.
        /// </summary>
        private DotNetObjectReference<RsTextbox> _dotNetReference;
        #endregion
        #endregion

        #region Service
        [Inject] private AppDataService AppDataSvc { get; set; } = null;
        [Inject] private IBlazorDownloadFileService DownFileService { get; set; } = null;
        [Inject] private NavigationManager NavManager { get; set; } = null;
        [Inject] private CommonJSRuntime JS { get; set; } = null;
        [Inject] private _keenthemes.IKTTheme KTTheme { get; set; } = null;
        #endregion

        private bool IsHtmlRender = false;

        #region OnInitialized
        protected override void OnInitialized()
        {
            base.OnInitialized();

            // CleanMode skips all generated classes, leaving only the caller's Class.
            if (!this.CleanMode)
            {
                if (IsRequired) { _Class += " rs-isrequired"; }

                if (this.ControlStyle == RsControlStyle.Solid)
                {
                    _Class += " form-control-solid";
                }
                else if (this.ControlStyle == RsControlStyle.Transparent)
                {
                    _Class += " form-control-transparent";
                }

                // Readonly adds the transparent class even when ControlStyle.Transparent already
                // added it; the repeat does no harm.
                if (Readonly) { _Class += " form-control-transparent"; }

                if (this.ControlSize == RsControlSize.Small)
                    _Class += "  h-34px w-f-12";
                else
                    _Class += " w-f-14"; // Html 컨트롤에서 ctrlSize를 구현할 수 없음으로 고정시켜 줌 !!

                _Class = _Class + " " + Class;
            }
            else
                _Class = Class;

            // Both ItemSource and Path are needed to resolve the bound property; with either
            // missing, TargetType stays null.
            if (ItemSource != null && !string.IsNullOrEmpty(Path))
            {
                TargetType = ItemSource.GetProp(Path);
            }
        }

        protected override async Task OnInitializedAsync()
        {
            await Task.Delay(0);

            if (Type == RsTextBoxTypes.Html)
            {
                Console.WriteLine("Init : HTML RENDER {0}  {1} !!", DateTime.Now, IsHtmlRender);
            }
        }

        #endregion

        #region OnAfterRender
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Checked on every render but created only once, before the firstRender branch that
            // hands it to script.
            if (_dotNetReference == null) _dotNetReference = DotNetObjectReference.Create(this);

            if (firstRender)
            {
                string parttern = "";
                // The doubled braces in the interpolated string produce literal regex braces;
                // every other kind passes an empty pattern.
                if (Type == RsTextBoxTypes.Numeric) parttern = @$"^\d*(\.\d{{0,{DecimalLength}}})?$";
                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsTextbox.init", ID, Type.ToString(), _dotNetReference, "Change_Value", parttern);
                // Runs after the script init, so the first render shows the initial _Value, then
                // DataBind loads the bound value and re-renders.
                DataBind();
            }
        }

        public void DataBind()
        {
            try
            {
                // Without ItemSource the component keeps whatever the Value parameter set.
                if (ItemSource == null) return;

                // A DateTime also goes to _DtValue, which the time pickers show and write back; the
                // text kinds read the property as text in _Value.
                var bound = ItemSource.GetPropValue(Path);
                if (bound is DateTime dt) _DtValue = dt;
                // The value also passes through the Value setter as text, so a DateTime ends up in
                // both fields, and a null property becomes an empty string.
                Value = Convert.ToString(bound);
                StateHasChanged();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void DataUpdate()
        {
            try
            {
                if (ItemSource == null) return;

                // The text is converted to the property's type and then, if NumericType asks for
                // it, forced to decimal or int. For example, "1500" with NumericType "Int" is
                // stored as the int 1500; a null result is replaced by 0 converted to the property
                // type.
                if (Type == RsTextBoxTypes.Numeric)
                {
                    var t = ItemSource.GetProp(Path);
                    var v = _Value.Converter(t.PropertyType);
                    if (NumericType == "Decimal")
                    {
                        v = Convert.ToDecimal(v);
                    }

                    if (NumericType == "Int")
                    {
                        v = Convert.ToInt32(v);
                    }

                    if (v == null)
                    {
                        v = 0.Converter(t.PropertyType);
                    }

                    ItemSource.SetPropValue(Path, v);
                }
                else if (Type == RsTextBoxTypes.TimePicker || Type == RsTextBoxTypes.LongTimePicker)
                {
                    // The time kinds write _DtValue instead of the text, so the property receives
                    // the picked time rather than its formatted string.
                    var t = ItemSource.GetProp(Path);
                    var v = _DtValue.Converter(t.PropertyType);
                    if (v == null)
                    {
                        v = 0.Converter(t.PropertyType);
                    }

                    ItemSource.SetPropValue(Path, v);
                }
                else
                    ItemSource.SetPropValue(Path, _Value);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Re-renders even when the write-back throws, so the view reflects the current
                // fields.
                StateHasChanged();
            }

        }

        public async void AutoResize()
        {
            // Asks script to resize the element whose id is ID.
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsTextbox.autoresize", ID);
        }

        /// <summary>
        /// Handles ValueChanged from the short TimePicker. It keeps the DateTime and its "HH:mm"
        /// text (14:05:30 becomes "14:05"), then writes back and notifies; DataUpdate returns early
        /// when there is no ItemSource.
        /// </summary>
        private async Task JS_Change_DtValue(DateTime val)
        {
            try
            {
                await Task.Delay(0);
                _DtValue = val;
                _Value = val.ToString("HH:mm");

                DataUpdate();
                if (OnChagned.HasDelegate) await OnChagned.InvokeAsync(new RsTextBoxArgs() { Text = val.ToString("HH:mm") });
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                StateHasChanged();
            }
        }
        /// <summary>
        /// Same as JS_Change_DtValue for LongTimePicker, but with seconds kept in the "HH:mm:ss"
        /// text.
        /// </summary>
        private async Task JS_Change_LongDtValue(DateTime val)
        {
            try
            {
                await Task.Delay(0);
                _DtValue = val;
                _Value = val.ToString("HH:mm:ss");

                DataUpdate();
                if (OnChagned.HasDelegate) await OnChagned.InvokeAsync(new RsTextBoxArgs() { Text = val.ToString("HH:mm:ss") });
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                StateHasChanged();
            }
        }

        /// <summary>
        /// Shared by script and by the Telerik text and masked boxes; it is the path that writes
        /// text edits back to ItemSource and raises OnChagned.
        /// </summary>
        [JSInvokable("Change_Value")]
        public async Task JS_Change_Value(string val)
        {
            try
            {
                await Task.Delay(0);
                _Value = val;

                if (ItemSource != null)
                {
                    DataUpdate();
                }

                if (OnChagned.HasDelegate) await OnChagned.InvokeAsync(new RsTextBoxArgs() { Text = val });
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                StateHasChanged();
            }
        }

        /// <summary>
        /// Forwards the text sent by script to OnKeydown and then re-renders.
        /// </summary>
        [JSInvokable("Keydown")]
        public async void JS_KeyDown(string val)
        {
            try
            {
                await Task.Delay(0);
                if (OnKeydown.HasDelegate) await OnKeydown.InvokeAsync(new RsTextBoxArgs() { Text = val });
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                StateHasChanged();
            }
        }

        /// <summary>
        /// Forwards only the key code, not the text, and does not re-render afterwards.
        /// </summary>
        [JSInvokable("keyup")]
        public async void JS_KeyUp(int code)
        {
            try
            {
                await Task.Delay(0);
                if (OnKeyup.HasDelegate) await OnKeyup.InvokeAsync(new RsTextBoxArgs() { Code = code });
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Cancel sends the literal text "esc" through Change_Value, so it reaches _Value,
        /// ItemSource and OnChagned like any typed value.
        /// </summary>
        [JSInvokable("Cancel")]
        public async Task OnCancel()
        {
            await Task.Delay(1);
            await JS_Change_Value("esc");
        }

        #endregion

        #region Render

        /// <summary>
        /// Sequence numbers are fixed per element and attribute, and each branch uses its own
        /// range; new attributes need fresh numbers that keep the ordering stable for diffing.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", ContainerClass);
            if (!string.IsNullOrEmpty(Title))
            {
                __builder.OpenElement(2, "label");
                __builder.AddAttribute(3, "for", ID);
                // The required marker is shown only when the field is required and editable.
                __builder.AddAttribute(4, "class", $"{(IsRequired && !Readonly ? "required" : "")} {TitleClass}");
                __builder.AddContent(5, Title);
                __builder.CloseElement();
            }

            if (Type == RsTextBoxTypes.Textbox)
            {
                __builder.OpenElement(6, "input");
                __builder.AddAttribute(7, "type", "text");
                __builder.AddAttribute(8, "id", ID);
                __builder.AddAttribute(9, "name", ID);
                __builder.AddAttribute(10, "class", _Class);
                __builder.AddAttribute(11, "maxlength", MaxLength);
                __builder.AddAttribute(12, "autocomplete", "off");
                __builder.AddAttribute(13, "readonly", Readonly);
                __builder.AddAttribute(14, "placeholder", Placeholder);
                // The value attribute and the onchange binder form a two-way binding on _Value;
                // the binder only assigns the field and neither writes to ItemSource nor raises
                // OnChagned.
                __builder.AddAttribute(15, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_Value));
                __builder.AddAttribute(16, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _Value = __value, _Value));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
            }
            else if (Type == RsTextBoxTypes.Password)
            {
                __builder.OpenElement(17, "input");
                __builder.AddAttribute(18, "type", "password");
                __builder.AddAttribute(19, "name", ID);
                __builder.AddAttribute(20, "id", ID);
                __builder.AddAttribute(21, "class", _Class);
                __builder.AddAttribute(22, "maxlength", MaxLength);
                __builder.AddAttribute(23, "autocomplete", "off");
                __builder.AddAttribute(24, "readonly", Readonly);
                __builder.AddAttribute(25, "placeholder", Placeholder);
                __builder.AddAttribute(26, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_Value));
                __builder.AddAttribute(27, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _Value = __value, _Value));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
            }
            else if (Type == RsTextBoxTypes.TextArea)
            {
                __builder.OpenElement(28, "textarea");
                __builder.AddAttribute(29, "class", $"{_Class} f-ns-normal");
                __builder.AddAttribute(30, "id", ID);
                __builder.AddAttribute(31, "maxlength", MaxLength);
                __builder.AddAttribute(32, "readonly", Readonly);
                // Marks the textarea for the theme's autosize behavior.
                __builder.AddAttribute(33, "data-kt-autosize", "true");
                __builder.AddAttribute(34, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_Value));
                __builder.AddAttribute(35, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _Value = __value, _Value));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
            }
            else if (Type == RsTextBoxTypes.TelerikTextBox)
            {
                __builder.OpenComponent<Telerik.Blazor.Components.TelerikTextBox>(36);
                __builder.AddComponentParameter(37, "Enabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Enabled));
                __builder.AddComponentParameter(38, "MaxLength", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(MaxLength));
                __builder.AddComponentParameter(39, "Class", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Class));
                __builder.AddComponentParameter(40, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_Value));
                __builder.AddComponentParameter(41, "DebounceDelay", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(DebounceDelay));
                // Text edits go straight into JS_Change_Value, which updates _Value, writes back
                // and notifies.
                __builder.AddComponentParameter(42, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, (System.String val) => JS_Change_Value(val))));
                __builder.CloseComponent();
            }
            else if (Type == RsTextBoxTypes.Numeric)
            {
                __builder.OpenElement(43, "input");
                __builder.AddAttribute(44, "type", "number");
                __builder.AddAttribute(45, "id", ID);
                __builder.AddAttribute(46, "step", Step);
                __builder.AddAttribute(47, "name", ID);
                __builder.AddAttribute(48, "maxlength", MaxLength);
                __builder.AddAttribute(49, "readonly", Readonly);
                __builder.AddAttribute(50, "class", _Class);
                __builder.AddAttribute(51, "autocomplete", "off");
                __builder.AddAttribute(52, "placeholder", Placeholder);
                // Invariant culture keeps '.' as the decimal separator whatever the UI culture,
                // matching the regex built for DecimalLength.
                __builder.AddAttribute(53, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_Value, System.Globalization.CultureInfo.InvariantCulture));
                __builder.AddAttribute(54, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _Value = __value, _Value, System.Globalization.CultureInfo.InvariantCulture));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
            }
            else if (Type == RsTextBoxTypes.Html)
            {
                __builder.OpenElement(55, "textarea");
                __builder.AddAttribute(56, "class", $"RxTextBoxHtml {_Class} f-ns-normal");
                __builder.AddAttribute(57, "id", ID);
                __builder.AddAttribute(58, "readonly", Readonly);
                // A fixed 128 replaces MaxLength for this kind.
                __builder.AddAttribute(59, "maxlength", "128");
                __builder.AddAttribute(60, "data-kt-autosize", "true");
                __builder.AddAttribute(61, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_Value));
                __builder.AddAttribute(62, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _Value = __value, _Value));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
            }
            else if (Type == RsTextBoxTypes.Masked)
            {
                __builder.OpenComponent<Telerik.Blazor.Components.TelerikMaskedTextBox>(63);
                __builder.AddComponentParameter(64, "Enabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Enabled));
                __builder.AddComponentParameter(65, "Class", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_Class));
                __builder.AddComponentParameter(66, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_Value));
                // Fixed mask for hours and minutes as two digits, a colon, and two digits; edits
                // go through JS_Change_Value as text.
                __builder.AddComponentParameter(67, "Mask", "00:00");
                __builder.AddComponentParameter(68, "DebounceDelay", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(DebounceDelay));
                __builder.AddComponentParameter(69, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, (System.String val) => JS_Change_Value(val))));
                __builder.CloseComponent();
            }
            else if (Type == RsTextBoxTypes.TimePicker)
            {
                __builder.OpenComponent<Telerik.Blazor.Components.TelerikTimePicker<DateTime>>(70);
                __builder.AddComponentParameter(71, "Enabled", Enabled);
                __builder.AddComponentParameter(72, "Class", _Class);
                // Displays hours and minutes; the bound value is _DtValue, not the text field.
                __builder.AddComponentParameter(73, "Format", "HH:mm");
                __builder.AddComponentParameter(74, "Value", _DtValue);
                __builder.AddComponentParameter(75, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.DateTime>(this, (DateTime d) => JS_Change_DtValue(d)));
                __builder.CloseComponent();
            }
            else if (Type == RsTextBoxTypes.LongTimePicker)
            {
                __builder.OpenComponent<Telerik.Blazor.Components.TelerikTimePicker<DateTime>>(76);
                __builder.AddComponentParameter(77, "Enabled", Enabled);
                __builder.AddComponentParameter(78, "Class", _Class);
                // Displays seconds as well; changes go to JS_Change_LongDtValue.
                __builder.AddComponentParameter(79, "Format", "HH:mm:ss");
                __builder.AddComponentParameter(80, "Value", _DtValue);
                __builder.AddComponentParameter(81, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.DateTime>(this, (DateTime d) => JS_Change_LongDtValue(d)));
                __builder.CloseComponent();
            }
            // Closes the container div. If Type matches none of the branches, only the container
            // and the optional label are rendered.
            __builder.CloseElement();
        }
        #endregion

    }
}
