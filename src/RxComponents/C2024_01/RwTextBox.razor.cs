/*
 * Renders one input-like element chosen by Type and keeps it in sync with a bound value through
 * JavaScript interop rather than Blazor value binding. Data flows in from either the Value
 * parameter or the ItemSource property named by Path: OnBaseParametersSetAsync detects a change
 * and ItemValue_To_UI formats the value and pushes it with rwtext_setvalue. Data flows out when
 * script calls the JSInvokable UI_To_ItemValue, which parses the text, writes it back to
 * ItemSource, raises ValueChanged and returns the formatted text for display. On first render,
 * rwtext_init receives the element and a DotNetObjectReference before the first value is pushed,
 * and UI_To_ItemValue ignores input while the last push reported failure.
 */
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Infrastructure;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Telerik.Blazor.Components;
using Elvavo.RxControls.Data.Entity;
using JalveTec.RxComponents._keenthemes;
using JalveTec.RxComponents.C2024._01;
using JalveTec.Services;

namespace JalveTec.RxComponents.C2024_01;

// [버전 2024-01-01]
[Route("/custom-input")]
public class RwTextBox : BaseComponent
{
    #region [ :: Parameters :: ]
    /// <summary>
    /// Selects both the rendered markup in BuildRenderTree and the parsing rules in
    /// ParseAndFormatValue, so changing it switches element kind and value type together.
    /// </summary>
    [Parameter] public RwTextBoxType Type { get; set; } = RwTextBoxType.TextBox;
    /// <summary>
    /// Display pattern for Decimal and Int results and for DateTime results; Date always uses
    /// yyyy-MM-dd instead, so a DateTime box shows whatever this pattern does to a DateTime.
    /// </summary>
    [Parameter] public string FormatString { get; set; } = "#,##0";
    [Parameter] public string Class { get; set; } = "";
    [Parameter] public string InputClass { get; set; } = "";
    /// <summary>
    /// Object whose property named by Path is read for display and assigned on user input; it is
    /// only used when Value is null and Path is non-empty.
    /// </summary>
    [Parameter] public object ItemSource { get; set; }
    [Parameter] public string Path { get; set; }
    [Parameter] public string Path2 { get; set; }
    [Parameter] public string Placeholder { get; set; } = "";
    [Parameter] public int MaxLength { get; set; } = 50;
    /// <summary>
    /// Upper bound on decimal places kept in the parsed Decimal value; for example typing 1.2345
    /// with the default 2 stores 1.23, while fewer typed places are kept as typed.
    /// </summary>
    [Parameter] public int DecimalLength { get; set; } = 2;
    [Parameter] public bool IsReadOnly { get; set; }
    [Parameter] public EventCallback<object> ValueChanged { get; set; }
    [Parameter] public bool IsChecked { get; set; } //CheckBox Property
    [Parameter] public EventCallback<bool> IsCheckedChanged { get; set; }
    [Parameter] public IEnumerable<RwCommonItemOption> RadioOptions { get; set; }
    [Parameter] public string RadioInterval { get; set; }
    [Parameter] public string Label { get; set; } = "";
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }
    /// <summary>
    /// Takes precedence over ItemSource/Path whenever it is non-null, both when choosing what to
    /// display and when computing the new item value.
    /// </summary>
    [Parameter] public object Value { get; set; }
    [Parameter] public EventCallback<KeyboardEventArgs> OnKeyDown { get; set; }
    [Parameter] public EventCallback<KeyboardEventArgs> OnKeyUp { get; set; }

    #endregion


    #region [ :: Private Property :: ]
    private ElementReference _text { get; set; }
    private DotNetObjectReference<RwTextBox> _dotNetReference { get; set; }
    private object _itemSource { get; set; }
    private object _itemValue { get; set; }
    /// <summary>
    /// Last formatted text sent to or accepted from the UI; UI_To_ItemValue compares against it to
    /// skip repeated input, and failed parses fall back to re-formatting it.
    /// </summary>
    private string _oldValue { get; set; } = null;
    /// <summary>
    /// Last Value seen from the parent or last value reported through ValueChanged, so that echoing
    /// the same value back does not count as a parameter change.
    /// </summary>
    private object _oldParameterValue { get; set; } = null;
    /// <summary>
    /// Shared by the toggle input id and its label's for attribute, and used as the radio group
    /// name and id prefix.
    /// </summary>
    private string _uniqueName { get; set; } = Guid.NewGuid().ToString();
    /// <summary>
    /// Decimal and Int use a plain text input so formatted strings such as 1,234 can be shown;
    /// GridDecimal uses the native number input instead.
    /// </summary>
    private string InputType => Type switch
    {
        RwTextBoxType.Password => "password",
        RwTextBoxType.Switch => "checkbox",
        RwTextBoxType.Decimal => "text",
        RwTextBoxType.GridDecimal => "number",
        RwTextBoxType.Int => "text",
        RwTextBoxType.Date => "date",
        RwTextBoxType.DateTime => "datetime-local",
        RwTextBoxType.CheckBox => "checkbox",
        _ => "text",
    };
    /// <summary>
    /// Private deep copy of RadioOptions, kept so a later comparison still detects changes the
    /// parent makes to the same list instances.
    /// </summary>
    private IEnumerable<RwCommonItemOption> _radioOptions { get; set; }
    /// <summary>
    /// Holds the result of the most recent rwtext_setvalue call; UI_To_ItemValue drops input while
    /// it is false.
    /// </summary>
    private bool _set_value_success = false;

    private bool UseDebounce = true;
    #endregion [Private Property]

    #region [ :: Dependency Injection :: ]
    [Inject] AppDataService AppDataSvc { get; set; } = null;
    [Inject] IBlazorDownloadFileService DownFileService { get; set; } = null;
    [Inject] NavigationManager NavManager { get; set; } = null;
    [Inject] JalveTec.Common.Services.CommonJSRuntime JS { get; set; } = null;
    [Inject] IKTTheme KTTheme { get; set; } = null;
    #endregion [Dependency Injection]

    #region [ :: Render :: ] ============================================================================================================
    /// <summary>
    /// Each branch uses its own range of sequence numbers so the diff treats a Type change as
    /// different content. No value or checked attribute is rendered in any branch; content reaches
    /// the element only through the JS calls. Key events are wired only for the default input and
    /// DatePicker.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        switch (Type)
        {
            case RwTextBoxType.Textarea:
                builder.OpenElement(0, "textarea");
                builder.AddAttribute(1, "class", "rw-textbox-input rw-textbox " + Class);
                builder.AddAttribute(2, "data-rw-type", Type);
                builder.AddAttribute(3, "disabled", IsReadOnly);
                builder.AddAttribute(4, "placeholder", Placeholder);
                builder.AddElementReferenceCapture(5, element => _text = element);
                builder.CloseElement();
                break;
            case RwTextBoxType.Quill:
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "w-f-pred border border-1 border-gray-300 h-auto " + Class);
                builder.AddAttribute(8, "placeholder", Placeholder);
                // Only the Quill branch spreads the captured unmatched attributes; other types
                // ignore them.
                builder.AddMultipleAttributes(9, Attributes);
                builder.AddAttribute(10, "aria-disabled", IsReadOnly);
                builder.AddAttribute(11, "data-rw-type", Type);
                builder.AddElementReferenceCapture(12, element => _text = element);
                builder.CloseElement();
                break;
            case RwTextBoxType.CheckBox:
                RenderToggle(builder, "rw-textbox-checkbox-container gap-3 d-flex align-items-center " + Class, "rw-textbox-input rw-textbox-checkbox " + InputClass);
                break;
            case RwTextBoxType.Switch:
                RenderToggle(builder, "form-check form-switch rw-textbox-switch " + Class, "form-check-input");
                break;
            case RwTextBoxType.Date:
                RenderPickerInput(builder, "rw-textbox rw-textbox-input rw-textbox-date " + Class, false);
                break;
            case RwTextBoxType.DatePicker:
                RenderPickerInput(builder, "rw-textbox rw-textbox-input rw-textbox-datepicker " + Class, true);
                break;
            case RwTextBoxType.DateRangePicker:
            case RwTextBoxType.DateTimeRangePicker:
                RenderPickerInput(builder, "rw-textbox rw-textbox-input rw-textbox-daterangepicker " + Class, false);
                break;
            case RwTextBoxType.RadioGroup:
                RenderRadioGroup(builder);
                break;
            default:
                builder.OpenElement(60, "input");
                builder.AddAttribute(61, "type", InputType);
                builder.AddAttribute(62, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, TextBox_OnKeyDown));
                builder.AddAttribute(63, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, TextBox_OnKeyUp));
                builder.AddAttribute(64, "data-rw-decimal-length", DecimalLength);
                builder.AddAttribute(65, "data-rw-format-string", FormatString);
                builder.AddAttribute(66, "data-rw-type", Type);
                builder.AddAttribute(67, "disabled", IsReadOnly);
                builder.AddAttribute(68, "class", "rw-textbox rw-textbox-input " + Class);
                builder.AddAttribute(69, "placeholder", Placeholder);
                builder.AddElementReferenceCapture(70, element => _text = element);
                builder.CloseElement();
                break;
        }
    }

    /// <summary>
    /// Shared markup for CheckBox and Switch: an input plus a label tied to it by _uniqueName, so
    /// clicking the label text toggles the input. IsChecked is not rendered here.
    /// </summary>
    private void RenderToggle(RenderTreeBuilder builder, string containerClass, string inputClass)
    {
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", containerClass);
        builder.OpenElement(22, "input");
        builder.AddAttribute(23, "id", _uniqueName);
        builder.AddAttribute(24, "type", InputType);
        builder.AddAttribute(25, "data-rw-type", Type);
        builder.AddAttribute(26, "class", inputClass);
        builder.AddAttribute(27, "role", "switch");
        builder.AddAttribute(28, "disabled", IsReadOnly);
        builder.AddElementReferenceCapture(29, element => _text = element);
        builder.CloseElement();
        builder.AddMarkupContent(30, "\r\n        ");
        builder.OpenElement(31, "label");
        builder.AddAttribute(32, "class", "rw-textbox-label");
        builder.AddAttribute(33, "for", _uniqueName);
        builder.AddContent(34, Label);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Date, DatePicker and both range pickers share this input; only DatePicker passes true to
    /// receive key events.
    /// </summary>
    private void RenderPickerInput(RenderTreeBuilder builder, string cssClass, bool withKeyEvents)
    {
        builder.OpenElement(40, "input");
        if (withKeyEvents)
        {
            builder.AddAttribute(41, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, TextBox_OnKeyDown));
            builder.AddAttribute(42, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, TextBox_OnKeyUp));
        }
        builder.AddAttribute(43, "type", InputType);
        builder.AddAttribute(44, "data-rw-type", Type);
        builder.AddAttribute(45, "disabled", IsReadOnly);
        builder.AddAttribute(46, "class", cssClass);
        builder.AddAttribute(47, "placeholder", Placeholder);
        builder.AddElementReferenceCapture(48, element => _text = element);
        builder.CloseElement();
    }

    /// <summary>
    /// Renders nothing but the empty container when RadioOptions is null or empty.
    /// </summary>
    private void RenderRadioGroup(RenderTreeBuilder builder)
    {
        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "id", _uniqueName);
        builder.AddAttribute(82, "data-rw-type", Type);
        builder.AddAttribute(83, "class", "gap-3 d-flex align-items-center ");
        builder.AddElementReferenceCapture(84, element => _text = element);
        if (RadioOptions != null && RadioOptions.Any())
        {
            foreach (var option in RadioOptions)
            {
                // Two options with the same Value produce the same id, so both labels would point
                // at the first input.
                string optionId = _uniqueName + "_" + option.Value;
                builder.OpenElement(85, "input");
                builder.AddAttribute(86, "class", "rw-textbox-radio " + InputClass);
                builder.AddAttribute(87, "data-rw-type", Type);
                builder.AddAttribute(88, "type", "radio");
                builder.AddAttribute(89, "name", _uniqueName);
                builder.AddAttribute(90, "disabled", option.IsDisable);
                builder.AddAttribute(91, "id", optionId);
                // Passed as a literal string, so it is emitted as inline script rather than a
                // Blazor event handler.
                builder.AddAttribute(92, "onclick", "event.stopPropagation();");
                builder.AddAttribute(93, "value", option.Value);
                builder.CloseElement();
                builder.AddMarkupContent(94, "\r\n                ");
                builder.OpenElement(95, "label");
                builder.AddAttribute(96, "class", "rw-textbox-label " + RadioInterval);
                builder.AddAttribute(97, "for", optionId);
                builder.AddContent(98, option.Label);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }
    #endregion [Render]

    #region [ :: Base Methods :: ] ============================================================================================================
    /// <summary>
    /// Registration has to wait for the first render, because _text is only filled by the element
    /// reference capture after rendering.
    /// </summary>
    protected override async Task OnBaseAfterRenderAsync(bool firstRender)
    {
        await base.OnBaseAfterRenderAsync(firstRender);
        if (firstRender)
        {
            _uniqueName = Guid.NewGuid().ToString();
            _dotNetReference = DotNetObjectReference.Create(this);
            if (RwTextBoxType.RadioGroup == Type) { }
            // Hands the element and the .NET reference to script, which is how UI_To_ItemValue
            // later gets called; the value push after it repeats one that ran during parameter
            // setting.
            await JS.TryInvokeVoidAsync("rwtext_init", _text, _dotNetReference);
            await ItemValue_To_UI();
        }
    }

    /// <summary>
    /// _text는 Blazor ElementReference 타입으로,  Blazor의 해당 객체의
    /// ElementReference 속성이 이를 획득하니까, _text를 이용해서, 
    /// UI의 value에 Blazor에서 데이터를 넣어 줄수 있다.
    /// </summary>
    public ElementReference TextBoxElement { get { return _text; } }
    #endregion [파라미터]

    #region [ :: Base Methods :: ] ============================================================================================================

    /// <summary>
    /// Pushes to the UI only when something relevant changed: the radio option list, the Value
    /// parameter, or the effective value read through ItemSource/Path.
    /// </summary>
    protected override async Task OnBaseParametersSetAsync()
    {
        bool is_update = false;
        // -------------------------------------------- 
        if (RwTextBoxType.RadioGroup == Type)
        {
            // A radio option change forces a push even when the value itself is unchanged, so the
            // selection can be re-applied to the new markup.
            if (!EntityHelper.AreCollectionsEqual(_radioOptions, RadioOptions))
            {
                _radioOptions = RadioOptions?.Select(x => x.Copy()).ToList();
                is_update = true;
            }
        }
        // -------------------------------------------- 
        if (!EntityHelper.AreValuesEqual(_oldParameterValue, Value))
        {
            _oldParameterValue = Value;
            is_update = true;
        }
        // Falls back to the ItemSource property only while Value is null; for example Value null
        // with Path set to Name yields ItemSource.Name.
        object newValue = _oldParameterValue ?? (ItemSource != null && !string.IsNullOrEmpty(Path) ? ItemSource.GetPropValue(Path) : null);

        // ItemValue_To_UI reads Value and ItemSource directly, so _itemValue only decides whether
        // a push happens, not what is pushed.
        if (is_update || !EntityHelper.AreValuesEqual(_itemValue, newValue))
        {
            _itemValue = newValue;
            await ItemValue_To_UI();
        }

        await InvokeAsync(StateHasChanged);
        await base.OnBaseParametersSetAsync();
    }
    #endregion


    #region [ :: 데이터 → UI :: ] ============================================================================================================
    /// <summary>
    /// 데이터 → UI
    /// </summary>
    public async Task<bool> ItemValue_To_UI()
    {
        try
        {
            // Value is formatted through the same parser used for typed input, so Decimal 1234.5
            // is shown as 1,235 with the default FormatString.
            if (Value != null)
            {
                object valueToUse = Value;
                string formattedValue = GetFormattedValue(Convert.ToString(valueToUse));
                _oldValue = formattedValue;
                bool res = await JS.TryInvokeAsync<bool>("rwtext_setvalue", _text, formattedValue);
                // Together these two checks just copy res into _set_value_success in every branch.
                if (false == res)
                {
                    _set_value_success = res;
                }
                if (res)
                {
                    _set_value_success = res;
                }
            }
            else if (ItemSource != null && !string.IsNullOrEmpty(Path))
            {
                object valueToUse = ItemSource.GetPropValue(Path);
                string formattedValue = GetFormattedValue(Convert.ToString(valueToUse));
                _oldValue = formattedValue; // 값 넣어줌으로써 변화감지하지 않도록
                bool res = await JS.TryInvokeAsync<bool>("rwtext_setvalue", this._text, formattedValue);
                if (false == res)
                {
                    _set_value_success = res;
                }
                if (res)
                {
                    _set_value_success = res;
                }
            }
            else
            {
                // With nothing bound the element is cleared with an empty string, which still
                // updates _oldValue and the success flag, but the method reports false.
                string null_formattedValue = GetFormattedValue("");
                _oldValue = null_formattedValue; // 값 넣어줌으로써 변화감지하지 않도록
                bool res = await JS.TryInvokeAsync<bool>("rwtext_setvalue", this._text, this._oldValue);
                if (false == res)
                {
                    _set_value_success = res;
                }
                if (res)
                {
                    _set_value_success = res;
                }
                return false ;// 값을 세팅할 수 없음.
            }

            // Returns true whenever a bound value was sent, even if the script call itself
            // returned false.
            return true;
        }
        catch (Exception ex)
        {
            // Any exception becomes a false result and leaves _set_value_success at its previous
            // value.
            return false;
        }
    }
    #endregion [데이터 → UI]


    #region [ :: UI → 데이터 :: ] ============================================================================================================
    /// <summary>
    /// UI → 데이터 || value: UI에서 입력한 값 :: 포맷팅 처리하여, return
    /// </summary>
    [JSInvokable("UI_To_ItemValue")]
    public async Task<string> UI_To_ItemValue(string value)
    {
        try
        {
            // Password input is masked in the log. Returning null while the last push failed stops
            // input from overwriting data that was never shown.
            Console.WriteLine($" RwTextBox UI_To_ItemValue {(Type == RwTextBoxType.Password ? "***" : value)} /// {_set_value_success}");

            // ItemValue_To_UI 메소드가 성공했는지 확인
            if (!_set_value_success)
            {
                Console.WriteLine(" RwTextBox SetValue가 실패하여 업데이트 하지 않습니다.");
                return null;
            }
            object parsedValue;
            // Type에 따라 값을 처리 및 format값으로 UI로 다시 반환
            string formattedValue = ParseAndFormatValue(value, out parsedValue);
            // parsedValue is null only when parsing failed, so a failed parse writes nothing and
            // only sends the previous formatted text back to the element.
            if (parsedValue != null)
            {
                // Equal formatted text means nothing visible changed, so neither ItemSource nor
                // ValueChanged is touched.
                if (_oldValue != formattedValue)
                {
                    _oldValue = formattedValue; // 값 넣어줌으로써 변화감지하지 않도록
                    if (ItemSource != null && !string.IsNullOrEmpty(Path))
                    {
                        ItemSource.SetPropValue(Path, parsedValue);
                    }
                    // Set before ValueChanged, since the parent re-renders inside it and passes the
                    // value back.
                    _itemValue = parsedValue; // 이건 부모 파라메터 클래스에게 맡김
                    // 부모님 파라메터 변경
                    if (!EntityHelper.AreValuesEqual(_oldParameterValue, parsedValue))
                    {
                        _oldParameterValue = parsedValue;
                        if (ValueChanged.HasDelegate) await ValueChanged.InvokeAsync(parsedValue);
                    }
                }
            }
            // The returned text goes back to the calling script for display, also in the
            // failed-parse case where it is the reformatted previous value.
            return formattedValue;
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }
    /// <summary>
    /// Returns the display text and sets parsedValue to the value to store; blank input yields an
    /// empty string for both, which UI_To_ItemValue still writes back. Types without a branch here
    /// pass the text through unchanged.
    /// </summary>
    private string ParseAndFormatValue(string value, out object parsedValue)
    {
        parsedValue = null;

        if (string.IsNullOrWhiteSpace(value))
        {
            parsedValue = string.Empty;  // 빈 문자열 반환
            return string.Empty;
        }

        // Everything except digits, points and minus signs is stripped first, so 1,234.5 becomes
        // 1234.5 before parsing.
        if (Type == RwTextBoxType.Decimal)
        {
            // 숫자, 소수점, 음수 부호 허용
            string clean = System.Text.RegularExpressions.Regex.Replace(value, @"[^\d.-]", "");

            try
            {
                if (decimal.TryParse(clean, out decimal num))
                {
                    // 특수 케이스 1: 마지막에 점만 있는 경우 (예: "123.")
                    if (clean.EndsWith("."))
                    {
                        // Keeps a trailing point while the user is still typing decimals, for
                        // example 123. stays 123. instead of collapsing to 123.
                        parsedValue = num; // 숫자만 저장
                        return num + ".";  // 숫자 + 점 형태로 유지
                    }

                    // 특수 케이스 2: 소수점 이하 자릿수 유지 (정수인 경우도 반영)
                    if (clean.Contains("."))
                    {
                        // Example with DecimalLength 2: 1234.567 has 3 typed places, so N2 gives
                        // 1,234.57 and Convert.ToDecimal turns it back into 1234.57, while the
                        // returned text uses FormatString and becomes 1,235 with the default.
                        int originalDecimals = clean.Split('.')[1].Length;
                        int decimalPlaces = Math.Min(originalDecimals, DecimalLength);
                        parsedValue = Convert.ToDecimal(num.ToString($"N{decimalPlaces}")); // Ensure consistency in decimal representation
                        return num.ToString(this.FormatString);
                    }

                    // 나머지 경우: 기본 포맷 적용
                    parsedValue = num;
                    return num.ToString(this.FormatString);
                }

                // Falls back to re-formatting the previous text and leaves parsedValue null, for
                // example when stripping left nothing parsable.
                return GetFormattedValue(_oldValue); // 변환 실패 시 원본 반환
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in ParseAndFormatValue: " + ex.Message);
                return GetFormattedValue(_oldValue); // 예외 발생 시 원본 반환
            }
        }
        // Minus signs are stripped here, so a negative number cannot be entered; points survive
        // stripping.
        if (Type == RwTextBoxType.Int)
        {
            // 숫자, 소수점, 패턴을 허용 
            string clean = System.Text.RegularExpressions.Regex.Replace(value, @"[^\d.]", "");

            try
            {
                if (decimal.TryParse(clean, out decimal num))
                {
                    // The stored value is the cleaned string, not a number; for example 1,234
                    // stores 1234 and displays 1,234, while 12.4 stores 12.4 and displays 12.
                    parsedValue = clean; // 숫자만 저장
                    return num.ToString(this.FormatString); 
                }
                return GetFormattedValue(_oldValue); // 변환 실패 시 원본 반환
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in ParseAndFormatValue: " + ex.Message);
                return GetFormattedValue(_oldValue); // 예외 발생 시 원본 반환
            }
        }


        if (Type == RwTextBoxType.DateTime || Type == RwTextBoxType.Date)
        {
            if (DateTime.TryParse(value, out DateTime dateValue))
            {
                parsedValue = dateValue;  // DateTime 객체로 저장
                // Date yields the yyyy-MM-dd form a native date input expects.
                return dateValue.ToString(Type == RwTextBoxType.Date ? "yyyy-MM-dd" : this.FormatString);  // 날짜 포맷 적용
            }
            else
            {
                return GetFormattedValue(_oldValue); // 변환 실패 시 원본 반환
            }
        }


        // 일반 문자열 처리
        parsedValue = value;
        return value;
    }
    /// <summary>
    /// Runs the full parse path and discards the parsed value, so it applies the same cleaning and
    /// fallback rules as typed input.
    /// </summary>
    public string GetFormattedValue(string value)
    {
        return ParseAndFormatValue(value, out object temp);
    }
    /// <summary>
    /// Converts the change event value to bool and reports it through IsCheckedChanged; it is not
    /// attached to any rendered element.
    /// </summary>
    private async Task OnChange(ChangeEventArgs e)
    {
        // UI -> Data
        this.IsChecked = (bool)e.Value;
        await IsCheckedChanged.InvokeAsync(IsChecked);
    }
    #endregion 데이터 → UI

    #region [ :: UI 에서 호출된 함수  :: ] ============================================================================================================
    /// <summary>
    /// Gets focus to this component.
    /// </summary>
    public async void Focus()
    {
        try
        {
            // Failures are logged with the current user id rather than thrown, since the caller
            // cannot await this method.
            await JS.TryInvokeVoidAsync("rwtext_setfocus", _text);
        }
        catch (Exception ex)
        {
            JalveTec.Common.AppCommon.AppCommon.AppendErrorLog(ex, AppDataSvc.UserID);
        }
    }
    /// <summary>
    /// Both key handlers only forward the browser event to the parent's callbacks.
    /// </summary>
    private async void TextBox_OnKeyDown(KeyboardEventArgs e)
    {
        await OnKeyDown.InvokeAsync(e);
    }
    private async void TextBox_OnKeyUp(KeyboardEventArgs e)
    {
        await OnKeyUp.InvokeAsync(e);
    }
    #endregion [:: UI에서 호출된 함수 ::]
}
