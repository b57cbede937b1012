/*
 * Renders one text-entry control inside a wrapping div with an optional label, and keeps its value
 * in step with a property of a bound object. Type picks the control: plain HTML input, password,
 * textarea or number field, or a Telerik text box, masked box or time picker. Text is held in
 * _Value and times in _DtValue. When ItemSource and Path are set, DataBind copies the property
 * into the control after the first render, and DataUpdate writes the edited value back, converting
 * it for numeric and time kinds. Value changes from the script's "Change_Value" call or a Telerik
 * ValueChanged callback go through handlers that call DataUpdate and then raise OnChagned.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor.Components;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Forms;

using Elvavo.RxControls.Data;
using Elvavo.RxControls.Data.Entity;
using Telerik.Blazor;

using JalveTec.RxComponents._keenthemes;
using JalveTec.Common;
using JalveTec.Services;
using JalveTec.Common.Services;
using RxMES.Core.Model.System;

using System.Globalization;
using System.Reflection;
using System.Text.Json;
using BlazorDownloadFile;
using JalveTec.RsComponent;
using System.Linq.Expressions;

namespace JalveTec.RxComponents.Component
{
	/// <summary>
	/// ✅텍스트 박스
	/// </summary>
	public class RxTextbox : RsComponentBase
    {
        #region [+] Property - 이 컴포난트에서만 사용하는 Service

        /// <summary>
        /// AppDataSvc supplies the LoginInfo passed with every script call made through JS below.
        /// </summary>
        [Inject]
        private AppDataService AppDataSvc { get; set; } = null!;

        [Inject]
        private IBlazorDownloadFileService DownFileService { get; set; } = null!;

        [Inject]
        private NavigationManager NavManager { get; set; } = null!;

        [Inject]
        private CommonJSRuntime JS { get; set; } = null!;

        [Inject]
        private IKTTheme KTTheme { get; set; } = null!;

    	#endregion // [+] Property - 이 컴포난트에서만 사용하는 Service

        #region [+] Property

        /// <summary>
        /// [Parameter] Textbox의 사용 타입
        /// </summary>
        [Parameter]
        public RsTextBoxTypes Type { get; set; }

        /// <summary>
        /// [Parameter] 숫자형 Textbox 타입일 때 Strange Type
        /// </summary>
        [Parameter]
        public string NumericType { get; set; } = null!;

        /// <summary>
        /// Read only by the Telerik kinds (text box, masked box and both time pickers); the plain
        /// HTML kinds are locked with Readonly instead.
        /// </summary>
        [Parameter]
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Becomes the maxlength of the plain inputs and the Telerik text box; the Html kind uses a
        /// fixed 128 and the masked box and time pickers ignore it.
        /// </summary>
        [Parameter]
        public int MaxLength { get; set; } = 32;

        /// <summary>
        /// OnInitialized appends this to _Class, but the Telerik text box receives Class by itself,
        /// without the form-control classes built there.
        /// </summary>
        [Parameter]
        public string Class { get; set; } = "w-f-14 f-ns-normal";

        [Parameter]
        public string ContainerClass { get; set; } = "fv-row mb-8";

        /// <summary>
        /// Object whose property named by Path is read by DataBind and written by DataUpdate; while
        /// it is null both return at once and no write-back happens.
        /// </summary>
        [Parameter]
        public object ItemSource { get; set; }

        [Parameter]
        public string Path { get; set; }

        /// <summary>
        /// Besides the readonly attribute, this hides the "required" label marker and adds
        /// form-control-transparent in OnInitialized.
        /// </summary>
        [Parameter]
        public bool Readonly { get; set; } = false;

        /// <summary>
        /// [Parameter] 값 변경시 Event callback
        /// </summary>
        [Parameter]
        public EventCallback<RsTextBoxArgs> OnChagned { get; set; }

        /// <summary>
        /// [Parameter] 키다운시 Event callback
        /// </summary>
        [Parameter]
        public EventCallback<RsTextBoxArgs> OnKeydown { get; set; }

        /// <summary>
        /// [Parameter] 텔러릭 Textbox 사용시 debuding delay 시간 설정
        /// </summary>
        [Parameter]
        public int DebounceDelay { get; set; }

        /// <summary>
        /// [Parameter] Textbox에서 사용할 태그 값
        /// </summary>
        [Parameter]
        public object Tag { get; set; }

        /// <summary>
        /// Rendered only on the Textbox, Password and Numeric kinds.
        /// </summary>
        [Parameter]
        public string Placeholder { get; set; }

        /// <summary>
        /// [Parameter] 숫자형일 때 사용할 스탭 값
        /// </summary>
        [Parameter]
        public decimal Step { get; set; } = 1000;

        /// <summary>
        /// [Parameter] 숫자형 Text box 일때 소수점 몇째 자리까지 입력받을지 설정
        /// </summary>
        [Parameter]
        public int DecimalLength { get; set; } = 0;

        //HH-mm 타입일때 사용할 타임 값
        private DateTime _DtValue;

        /// <summary>
        /// [Parameter]
        /// </summary>
        [Parameter] 
        public RsControlStyle ControlStyle { get; set; } = RsControlStyle.Basic;

        /// <summary>
        /// Built once in OnInitialized, so later changes to ControlStyle, Readonly, ControlSize or
        /// Class do not alter the rendered classes.
        /// </summary>
        private string _Class { get; set; } = "form-control";

        /// <summary>
        /// [Parameter] Textbox의 값입니다. Grid와 연결 시 Value에 ItemSource 와 Path 를 연결합니다.
        /// </summary>
        [Parameter]
        public object Value
        {
            // Reading Value yields the stored text converted to the bound property's type, so a
            // grid or parent sees the type it expects.
            get
            {
                #region Domain에서 어떻게 작동하는지.
                /*
                 * Value에 Itemsource와 Path는 양방향 바인딩 해주는 시스템 속성입니다.
                 * 그리미까, Value가 변경되면, ItemSouce의 Path에 값이 업데이트 되는 형식
                 * */
                #endregion
                if (_Value is DateTime)
                {
                    return _DtValue;
                }
                else if(_Value is int)
                {
                    return _Value.ToString();
                }
                // Without a resolved TargetType (no ItemSource or Path) the text is converted to
                // string.
                return _Value.Converter(TargetType?.PropertyType ?? typeof(string));
            }
            // A DateTime goes only to _DtValue and leaves _Value untouched; anything else is
            // stored as text, and Convert.ToString turns null into an empty string.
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
        /// Text state for every non-time kind; the HTML inputs and Telerik text and masked boxes
        /// render from it and write into it.
        /// </summary>
        private string _Value = "";

        private string _smallSize = "form-control w-f-14 f-ns-normal";

        /// <summary>
        /// PropertyInfo for Path on ItemSource, resolved in OnInitialized; it stays null when
        /// either is missing.
        /// </summary>
        private PropertyInfo TargetType { get; set; }

        #endregion

        #region [+] Layout
        /// <summary>
        /// Each Type branch uses its own fixed sequence numbers so the renderer can diff frames
        /// between renders; a Type matching no branch renders only the div and label.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", ContainerClass);

            if (!string.IsNullOrEmpty(Title))
            {
                builder.OpenElement(2, "label");
                builder.AddAttribute(3, "for", ID);
                // With IsRequired true, Readonly false and TitleClass "x" this gives "required x";
                // otherwise " x".
                builder.AddAttribute(4, "class", (IsRequired && !Readonly ? "required" : "") + " " + TitleClass);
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
                builder.AddAttribute(11, "maxlength", MaxLength);
                builder.AddAttribute(12, "autocomplete", "off");
                builder.AddAttribute(13, "readonly", Readonly);
                builder.AddAttribute(14, "placeholder", Placeholder);
                // The value, onchange binder and SetUpdatesAttributeName trio works like @bind: a
                // browser change only updates _Value, with no DataUpdate or OnChagned from this
                // binder.
                builder.AddAttribute(15, "value", BindConverter.FormatValue(_Value));
                builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, (string newValue) => _Value = newValue, _Value));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            else if (Type == RsTextBoxTypes.Password)
            {
                builder.OpenElement(17, "input");
                builder.AddAttribute(18, "type", "password");
                builder.AddAttribute(19, "name", ID);
                builder.AddAttribute(20, "id", ID);
                builder.AddAttribute(21, "class", _Class);
                builder.AddAttribute(22, "maxlength", MaxLength);
                builder.AddAttribute(23, "autocomplete", "off");
                builder.AddAttribute(24, "readonly", Readonly);
                builder.AddAttribute(25, "placeholder", Placeholder);
                builder.AddAttribute(26, "value", BindConverter.FormatValue(_Value));
                builder.AddAttribute(27, "onchange", EventCallback.Factory.CreateBinder(this, (string newValue) => _Value = newValue, _Value));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            else if (Type == RsTextBoxTypes.TextArea)
            {
                builder.OpenElement(28, "textarea");
                // Textarea kinds add the size classes again on top of _Class.
                builder.AddAttribute(29, "class", _Class + " w-f-14 f-ns-normal");
                builder.AddAttribute(30, "id", ID);
                builder.AddAttribute(31, "maxlength", MaxLength);
                builder.AddAttribute(32, "readonly", Readonly);
                builder.AddAttribute(33, "data-kt-autosize", "true");
                builder.AddAttribute(34, "value", BindConverter.FormatValue(_Value));
                builder.AddAttribute(35, "onchange", EventCallback.Factory.CreateBinder(this, (string newValue) => _Value = newValue, _Value));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            else if (Type == RsTextBoxTypes.TelerikTextBox)
            {
                // ValueChanged runs JS_Change_Value, the same handler the script calls, so typing
                // here writes back and raises OnChagned after DebounceDelay.
                builder.OpenComponent<TelerikTextBox>(36);
                builder.AddComponentParameter(37, "Enabled", Enabled);
                builder.AddComponentParameter(38, "MaxLength", (int?)MaxLength);
                builder.AddComponentParameter(39, "Class", Class);
                builder.AddComponentParameter(40, "Value", _Value);
                builder.AddComponentParameter(41, "DebounceDelay", DebounceDelay);
                builder.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<string>(this, JS_Change_Value));
                builder.CloseComponent();
            }
            else if (Type == RsTextBoxTypes.Numeric)
            {
                builder.OpenElement(43, "input");
                builder.AddAttribute(44, "type", "number");
                builder.AddAttribute(45, "id", ID);
                builder.AddAttribute(46, "step", Step);
                builder.AddAttribute(47, "name", ID);
                builder.AddAttribute(48, "maxlength", MaxLength);
                builder.AddAttribute(49, "readonly", Readonly);
                builder.AddAttribute(50, "class", _Class);
                builder.AddAttribute(51, "autocomplete", "off");
                builder.AddAttribute(52, "placeholder", Placeholder);
                // Invariant culture keeps '.' as the decimal separator, matching the pattern built
                // in OnAfterRenderAsync.
                builder.AddAttribute(53, "value", BindConverter.FormatValue(_Value, CultureInfo.InvariantCulture));
                builder.AddAttribute(54, "onchange", EventCallback.Factory.CreateBinder(this, (string newValue) => _Value = newValue, _Value, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            else if (Type == RsTextBoxTypes.Html)
            {
                builder.OpenElement(55, "textarea");
                builder.AddAttribute(56, "class", _Class + " w-f-14 f-ns-normal");
                builder.AddAttribute(57, "id", ID);
                builder.AddAttribute(58, "readonly", Readonly);
                // Fixed length of 128 that ignores MaxLength.
                builder.AddAttribute(59, "maxlength", "128");
                builder.AddAttribute(60, "data-kt-autosize", "true");
                builder.AddAttribute(61, "value", BindConverter.FormatValue(_Value));
                builder.AddAttribute(62, "onchange", EventCallback.Factory.CreateBinder(this, (string newValue) => _Value = newValue, _Value));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            else if (Type == RsTextBoxTypes.Masked)
            {
                // "00:00" mask holds an hour:minute text; the entered text goes to _Value through
                // JS_Change_Value, not to _DtValue.
                builder.OpenComponent<TelerikMaskedTextBox>(63);
                builder.AddComponentParameter(64, "Enabled", Enabled);
                builder.AddComponentParameter(65, "Class", _Class);
                builder.AddComponentParameter(66, "Value", _Value);
                builder.AddComponentParameter(67, "Mask", "00:00");
                builder.AddComponentParameter(68, "DebounceDelay", DebounceDelay);
                builder.AddComponentParameter(69, "ValueChanged", EventCallback.Factory.Create<string>(this, JS_Change_Value));
                builder.CloseComponent();
            }
            else if (Type == RsTextBoxTypes.TimePicker)
            {
                // Shows _DtValue as HH:mm; a pick goes through JS_Change_DtValue.
                builder.OpenComponent<TelerikTimePicker<DateTime>>(70);
                builder.AddComponentParameter(71, "Enabled", Enabled);
                builder.AddComponentParameter(72, "Class", _Class);
                builder.AddComponentParameter(73, "Format", "HH:mm");
                builder.AddComponentParameter(74, "Value", _DtValue);
                builder.AddComponentParameter(75, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, (DateTime d) => JS_Change_DtValue(d)));
                builder.CloseComponent();
            }
            else if (Type == RsTextBoxTypes.LongTimePicker)
            {
                // Same as the short picker but with seconds, handled by JS_Change_LongDtValue.
                builder.OpenComponent<TelerikTimePicker<DateTime>>(76);
                builder.AddComponentParameter(77, "Enabled", Enabled);
                builder.AddComponentParameter(78, "Class", _Class);
                builder.AddComponentParameter(79, "Format", "HH:mm:ss");
                builder.AddComponentParameter(80, "Value", _DtValue);
                builder.AddComponentParameter(81, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, (DateTime d) => JS_Change_LongDtValue(d)));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }
        #endregion

        #region [+] Event handler
        /// <summary>
        /// Builds _Class in fixed order: required, style, readonly, size, then Class. For
        /// IsRequired, Solid, Small and the default Class the result is "form-control rs-isrequired
        /// form-control-solid  h-34px p-2 w-f-14 f-ns-normal".
        /// </summary>
        protected override void OnInitialized()
        {
            // 부모 컴포넌트의 OnInitialized 함수를 호출해 준다
            base.OnInitialized();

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
            if(Readonly)
            {
                _Class += " form-control-transparent";
            }

            if (ControlSize == RsControlSize.Small)
            {
                _Class += "  h-34px p-2";
            }

            _Class += " " + Class;

            // Resolved only once; TargetType lets the Value getter convert text to the property's
            // type.
            if (ItemSource != null && !String.IsNullOrEmpty(Path))
            {
                TargetType = ItemSource.GetProp(Path);
            }

        }
        /// <summary>
        /// Runs only after the first render, when the element with ID exists for the script. It
        /// hands the script a .NET reference and the method name "Change_Value", then loads the
        /// bound value with DataBind.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                DotNetObjectReference<RxTextbox> dotNetReference = DotNetObjectReference.Create(this);
                string parttern = "";
                // Doubled braces become literal braces. With DecimalLength 2 the pattern is
                // ^\d*(\.\d{0,2})?$, which accepts "12.34" and rejects "12.345" or "-1"; with 0 it
                // accepts "12" and "12." only. Non-numeric kinds send an empty pattern.
                if (Type == RsTextBoxTypes.Numeric) parttern = $@"^\d*(\.\d{{0,{DecimalLength}}})?$";

                // Passes the ID, the kind as its enum name, the reference, the callback name and
                // the pattern.
                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsTextbox.init", ID, Type.ToString(), dotNetReference, "Change_Value", parttern);

                DataBind();
            }
        }

        #endregion

        #region [+] Function
        /// <summary>
        /// 데이터를 ItemSource를 연결한 데이터로 반영 하는 함수
        /// </summary>
        public void DataBind()
        {
            try
            {
                // Without a bound object nothing is loaded and no re-render is requested.
                if (ItemSource == null) return;
                // A DateTime also goes to _DtValue, which the time pickers show and write back; the
                // text kinds read the property as text in _Value.
                var bound = ItemSource.GetPropValue(Path);
                if (bound is DateTime dt) _DtValue = dt;
                // The Value setter receives text, so a DateTime property also lands in _Value as
                // culture-formatted text, and a null property becomes "".
                Value = Convert.ToString(bound);
                StateHasChanged();

            }
            catch (Exception)
            {

                // Rethrows with the original stack trace.
                throw;
            }

        }
        /// <summary>
        /// 데이터를 입력받아 ItemSource에 로컬 데이터로 반영한 후 디비에 적용할 수 있도록하는 함수
        /// </summary>
        public void DataUpdate()
        {
            try
            {
                // No-op when unbound, though the finally block still re-renders.
                if (ItemSource == null) return;

                #region 숫자형에 대한 데이터 설계
                // Numeric text is converted to the property's type, then NumericType "Decimal" or
                // "Int" forces that .NET type. Convert.ToInt32 rounds to even, so 2.5 becomes 2
                // and 3.5 becomes 4.
                if (Type == RsTextBoxTypes.Numeric)
                {
                    var prop = ItemSource.GetProp(Path);
                    object o = _Value.Converter(prop.PropertyType); // Converter 명시적 함수는 파라매터에 지정한 클래스로 캐스팅해서 보냄

                    if (NumericType == "Decimal")
                    {
                        o = Convert.ToDecimal(o);
                    }

                    if (NumericType == "Int")
                    {
                        o = Convert.ToInt32(o);
                    }

                    // A conversion that yields null falls back to zero in the property's type, so
                    // the property is never written null here.
                    if (o == null)
                    {
                        o = 0.Converter(prop.PropertyType);
                    }

                    ItemSource.SetPropValue(Path, o);

                }
                #endregion
                #region 날짜형
                else if(Type == RsTextBoxTypes.TimePicker || Type == RsTextBoxTypes.LongTimePicker)
                {
                    var prop = ItemSource.GetProp(Path);
                    // Time kinds write _DtValue rather than the text in _Value.
                    object o = _DtValue.Converter(prop.PropertyType); // Converter 명시적 함수는 파라매터에 지정한 클래스로 캐스팅해서 보냄
                    if (o == null)
                    {
                        o = 0.Converter(prop.PropertyType);
                    }
                    ItemSource.SetPropValue(Path, o);
                }
                #endregion

                else
                {
                    // Every other kind writes the raw text without conversion.
                    ItemSource.SetPropValue(Path, _Value);

                }



            }
            catch (Exception)
            {

                throw;
            }
            finally
            {

                // Re-renders whether the write succeeded or threw.
                StateHasChanged();
            }


        }
        /// <summary>
        /// 텍스트 박스의 사이즈를 자동으로 리사이징 하는 함수
        /// </summary>
        public async void AutoResize()
        {
            // The method returns to its caller before the script call finishes, and callers cannot
            // await it.
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsTextbox.autoresize", ID);
        }


        /// <summary>
        /// D/t형 일때  JS로 부터 날짜를 받아서 처리해줍니다.
        /// </summary>
        /// <param name="val"></param>
        private async Task JS_Change_DtValue(DateTime val)
        {
            try
            {
                // A zero delay returns a completed task, so the rest runs without yielding.
                await Task.Delay(0);

                _DtValue = val;
                // _Value gets the same time as text, e.g. 14:05:30 becomes "14:05" and that text
                // goes to OnChagned.
                _Value = val.ToString("HH:mm");

                // Called without an ItemSource check; DataUpdate returns early when unbound.
                DataUpdate();

                if (OnChagned.HasDelegate)
                {
                    await OnChagned.InvokeAsync(new RsTextBoxArgs() { Text = val.ToString("HH:mm") });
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
        /// Seconds variant of JS_Change_DtValue: 14:05:30 stays "14:05:30" in _Value and in
        /// OnChagned.
        /// </summary>
        private async Task JS_Change_LongDtValue(DateTime val)
        {
            try
            {
                await Task.Delay(0);

                _DtValue = val;
                _Value = val.ToString("HH:mm:ss");

                DataUpdate();

                if (OnChagned.HasDelegate)
                {
                    await OnChagned.InvokeAsync(new RsTextBoxArgs() { Text = val.ToString("HH:mm:ss") });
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
        /// JS로 부터 값을 받아서 처리해줍니다.
        /// </summary>
        /// <param name="val"></param>
        [JSInvokable("Change_Value")]
        public async Task JS_Change_Value(string val)
        {
            // Exposed to script as "Change_Value", the name given to the script in
            // OnAfterRenderAsync, and also the Telerik ValueChanged target. It stores the text,
            // writes it back when bound, then raises OnChagned with the raw text.
            try
            {
                await Task.Delay(0);
                _Value = val;

                if(ItemSource != null)
                {
                    DataUpdate();
                }
                
                if (OnChagned.HasDelegate)
                {
                    await OnChagned.InvokeAsync(new RsTextBoxArgs() { Text = val });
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
        /// JS로 부터 값을 받아서 처리해줍니다.
        /// </summary>
        /// <param name="val"></param>
        [JSInvokable("Keydown")]
        public async void JS_KeyDown(string val)
        {
            // Only forwards the key text to OnKeydown; the value and bound object are not touched.
            try
            {
                await Task.Delay(0);

                if (OnKeydown.HasDelegate)
                {
                    await OnKeydown.InvokeAsync(new RsTextBoxArgs() { Text = val });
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
        /// Feeds the literal text "ESC" through JS_Change_Value, so _Value, the bound property and
        /// OnChagned all receive "ESC".
        /// </summary>
        [JSInvokable("OnEsc")]
        public async Task OnEsc()
        {
            await JS_Change_Value("ESC");
        }


        private void _TelerikFocus()
        {
            int a = 1;

        }
        #endregion
    }

}
