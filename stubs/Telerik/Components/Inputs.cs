// Stand-in for Telerik UI for Blazor (not served here): the text, masked, numeric, date, time, switch, check box
// and toggle inputs. Written from the callers only. Each shows Value and raises ValueChanged (the toggle button:
// SelectedChanged) with the entered value converted to the value type.
using System.Globalization;
using System.Linq.Expressions;
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telerik.Blazor.Components
{
    /// <summary>A text input; every keystroke raises ValueChanged.</summary>
    public class TelerikTextBox : ComponentBase
    {
        [Parameter] public string Value { get; set; }
        [Parameter] public EventCallback<string> ValueChanged { get; set; }
        [Parameter] public Expression<Func<string>> ValueExpression { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public bool ReadOnly { get; set; }
        [Parameter] public int? MaxLength { get; set; }
        [Parameter] public string Class { get; set; }
        /// <summary>
        /// DebounceDelay is ignored here, and ValueChanged fires on every input event. Telerik
        /// waits that many milliseconds (150 by default) after typing stops before raising
        /// ValueChanged.
        /// </summary>
        [Parameter] public int DebounceDelay { get; set; }
        [Parameter] public string Width { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "input");
            b.AddAttribute(1, "class", Class);
            b.AddAttribute(2, "style", Width == null ? null : $"width:{Width}");
            b.AddAttribute(3, "maxlength", MaxLength);
            b.AddAttribute(4, "disabled", !Enabled);
            b.AddAttribute(5, "value", Value);
            b.AddAttribute(6, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set((string)e.Value)));
            b.AddAttribute(7, "readonly", ReadOnly);
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
        }

        async Task Set(string value)
        {
            Value = value;
            await ValueChanged.InvokeAsync(value);
        }
    }

    /// <summary>A text input that fits the entered digits into Mask ('0' = a digit, anything else is kept as written).</summary>
    public class TelerikMaskedTextBox : ComponentBase
    {
        [Parameter] public string Value { get; set; }
        [Parameter] public EventCallback<string> ValueChanged { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public string Class { get; set; }
        [Parameter] public string Mask { get; set; }
        [Parameter] public int DebounceDelay { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "input");
            b.AddAttribute(1, "class", Class);
            b.AddAttribute(2, "placeholder", Mask?.Replace('0', '_'));
            b.AddAttribute(3, "disabled", !Enabled);
            b.AddAttribute(4, "value", Value);
            b.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set((string)e.Value)));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
        }

        /// <summary>
        /// Only '0' is a slot here, and every other mask character is copied as written. Telerik's
        /// other mask rules, such as '9', 'L' and 'A', therefore act as plain text. The value also
        /// keeps those literals, whereas Telerik leaves them out while IncludeLiterals is false,
        /// which is its default. Example: with Mask "000-0000", the text "12345" gives "123-45",
        /// because filling stops at the first '0' slot that has no digit left.
        /// </summary>
        async Task Set(string text)
        {
            if (!string.IsNullOrEmpty(Mask) && !string.IsNullOrEmpty(text))
            {
                var digits = new Queue<char>(text.Where(char.IsDigit));
                var masked = new StringBuilder();
                foreach (var m in Mask)
                {
                    if (m != '0') masked.Append(m);
                    else if (digits.Count > 0) masked.Append(digits.Dequeue());
                    else break;
                }
                text = masked.ToString();
            }
            Value = text;
            await ValueChanged.InvokeAsync(text);
        }
    }

    /// <summary>
    /// A number input (T: int, decimal, double, nullable or object) shown with Format; an entry is rounded to
    /// Decimals and kept within Min/Max when those are given; the spin buttons add or take Step (default 1).
    /// </summary>
    public class TelerikNumericTextBox<T> : ComponentBase
    {
        [Parameter] public T Value { get; set; }
        [Parameter] public EventCallback<T> ValueChanged { get; set; }
        [Parameter] public Expression<Func<T>> ValueExpression { get; set; }
        [Parameter] public string Class { get; set; }
        [Parameter] public string Format { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public int Decimals { get; set; }
        [Parameter] public string Placeholder { get; set; }
        [Parameter] public T Step { get; set; }
        [Parameter] public T Min { get; set; }
        [Parameter] public T Max { get; set; }
        [Parameter] public bool ShowSpinButtons { get; set; } = true;
        [Parameter] public bool Arrows { get; set; } = true;
        [Parameter] public bool EnableMouseWheel { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> AdditionalAttributes { get; set; }

        bool hasDecimals, hasMin, hasMax;

        public override Task SetParametersAsync(ParameterView parameters)
        {
            hasDecimals = parameters.TryGetValue<object>(nameof(Decimals), out _);
            hasMin = parameters.TryGetValue<object>(nameof(Min), out var min) && min != null;
            hasMax = parameters.TryGetValue<object>(nameof(Max), out var max) && max != null;
            return base.SetParametersAsync(parameters);
        }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", Class);
            b.AddAttribute(2, "style", "display:inline-flex;align-items:center");
            b.OpenElement(3, "input");
            b.AddMultipleAttributes(4, AdditionalAttributes);
            b.AddAttribute(5, "inputmode", "decimal");
            b.AddAttribute(6, "style", "flex:1 1 auto;min-width:0;border:0;outline:0;background:transparent;text-align:inherit;color:inherit");
            b.AddAttribute(7, "placeholder", Placeholder);
            b.AddAttribute(8, "disabled", !Enabled);
            // Format is applied here even while the user is typing. Telerik applies Format only
            // while the input is not focused.
            b.AddAttribute(9, "value", Value is IFormattable f ? f.ToString(Format, CultureInfo.CurrentCulture) : Value?.ToString());
            b.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, Change));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            if (ShowSpinButtons && Arrows && Enabled)
            {
                b.OpenElement(11, "button");
                b.AddAttribute(12, "type", "button");
                b.AddAttribute(13, "tabindex", "-1");
                b.AddAttribute(14, "onclick", EventCallback.Factory.Create(this, () => Set(Number(Value) + StepSize())));
                b.AddContent(15, "▲");
                b.CloseElement();
                b.OpenElement(16, "button");
                b.AddAttribute(17, "type", "button");
                b.AddAttribute(18, "tabindex", "-1");
                b.AddAttribute(19, "onclick", EventCallback.Factory.Create(this, () => Set(Number(Value) - StepSize())));
                b.AddContent(20, "▼");
                b.CloseElement();
            }
            b.CloseElement();
        }

        static decimal Number(object value) => value == null ? 0 : Convert.ToDecimal(value, CultureInfo.CurrentCulture);
        decimal StepSize() => Number(Step) == 0 ? 1 : Number(Step);

        /// <summary>Empty text clears the value; text that is no number puts the shown value back.</summary>
        Task Change(ChangeEventArgs e)
        {
            var text = (string)e.Value;
            if (string.IsNullOrWhiteSpace(text)) return Put(default);
            if (decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out var number)) return Set(number);
            return Task.CompletedTask;
        }

        Task Set(decimal number)
        {
            if (hasDecimals) number = Math.Round(number, Decimals, MidpointRounding.AwayFromZero);
            if (hasMin) number = Math.Max(number, Number(Min));
            if (hasMax) number = Math.Min(number, Number(Max));
            // T = object keeps the type of the value it holds (decimal when it holds none).
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? (typeof(T) == typeof(object) ? Value?.GetType() ?? typeof(decimal) : typeof(T));
            return Put((T)Convert.ChangeType(number, type, CultureInfo.CurrentCulture));
        }

        async Task Put(T value)
        {
            Value = value;
            await ValueChanged.InvokeAsync(value);
        }
    }

    /// <summary>A date typed as text in Format (or any form DateTime.Parse reads).</summary>
    public class TelerikDateInput<T> : ComponentBase
    {
        [Parameter] public T Value { get; set; }
        [Parameter] public EventCallback<T> ValueChanged { get; set; }
        [Parameter] public string Format { get; set; }
        [Parameter] public string Class { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "input");
            b.AddAttribute(1, "class", Class);
            b.AddAttribute(2, "placeholder", Format);
            b.AddAttribute(3, "value", Value is IFormattable f ? f.ToString(Format, CultureInfo.CurrentCulture) : Value?.ToString());
            b.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, Change));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
        }

        async Task Change(ChangeEventArgs e)
        {
            var text = (string)e.Value;
            // Telerik's DateInput edits the date segment by segment within Format. Here, free text
            // is accepted if Format or DateTime.TryParse can read it. Text that neither can read
            // is dropped: the value stays the same and ValueChanged is not raised.
            if (!DateTime.TryParseExact(text, Format ?? "", CultureInfo.CurrentCulture, DateTimeStyles.None, out var date)
                && !DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date)) return;
            Value = EditorValue.To<T>(date);
            await ValueChanged.InvokeAsync(Value);
        }
    }

    /// <summary>A time of day (seconds too when Format has them) on the date the value already holds.</summary>
    public class TelerikTimePicker<T> : ComponentBase
    {
        [Parameter] public T Value { get; set; }
        [Parameter] public EventCallback<T> ValueChanged { get; set; }
        [Parameter] public string Format { get; set; }
        [Parameter] public string Class { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;

        bool Seconds => Format?.Contains('s') == true;

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "input");
            b.AddAttribute(1, "type", "time");
            b.AddAttribute(2, "step", Seconds ? "1" : "60");
            b.AddAttribute(3, "class", Class);
            b.AddAttribute(4, "disabled", !Enabled);
            // This is a native time input, so the shown time is always 24-hour HH:mm, or HH:mm:ss
            // when Format contains 's'. Telerik shows the time in Format itself.
            b.AddAttribute(5, "value", Value is DateTime d ? d.ToString(Seconds ? "HH:mm:ss" : "HH:mm", CultureInfo.InvariantCulture) : null);
            b.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, Change));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
        }

        async Task Change(ChangeEventArgs e)
        {
            if (!TimeSpan.TryParse((string)e.Value, CultureInfo.InvariantCulture, out var time)) return;
            Value = EditorValue.To<T>((Value is DateTime d ? d.Date : DateTime.Today) + time);
            await ValueChanged.InvokeAsync(Value);
        }
    }

    /// <summary>An on/off switch showing OnLabel or OffLabel.</summary>
    public class TelerikSwitch<T> : ComponentBase
    {
        [Parameter] public T Value { get; set; }
        [Parameter] public EventCallback<T> ValueChanged { get; set; }
        /// <summary>
        /// When OnLabel or OffLabel is null, this stub shows no text next to the switch. Telerik
        /// shows "ON" and "OFF" by default.
        /// </summary>
        [Parameter] public string OnLabel { get; set; }
        [Parameter] public string OffLabel { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            var on = Value is true;
            b.OpenElement(0, "label");
            b.AddAttribute(1, "style", "display:inline-flex;align-items:center;gap:4px");
            b.OpenElement(2, "input");
            b.AddAttribute(3, "type", "checkbox");
            b.AddAttribute(4, "role", "switch");
            b.AddAttribute(5, "disabled", !Enabled);
            b.AddAttribute(6, "checked", on);
            b.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, Change));
            b.SetUpdatesAttributeName("checked");
            b.CloseElement();
            b.AddContent(8, on ? OnLabel : OffLabel);
            b.CloseElement();
        }

        async Task Change(ChangeEventArgs e)
        {
            Value = EditorValue.To<T>(e.Value is true);
            await ValueChanged.InvokeAsync(Value);
        }
    }

    /// <summary>A button that stays pressed or released; a click flips Selected, then raises OnClick.</summary>
    public class TelerikToggleButton : ComponentBase
    {
        [Parameter] public string Class { get; set; }
        [Parameter] public bool Selected { get; set; }
        [Parameter] public EventCallback<bool> SelectedChanged { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "button");
            b.AddAttribute(1, "type", "button");
            b.AddAttribute(2, "class", Class);
            b.AddAttribute(3, "aria-pressed", Selected ? "true" : "false");
            b.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Click));
            b.AddContent(5, ChildContent);
            b.CloseElement();
        }

        async Task Click(MouseEventArgs e)
        {
            Selected = !Selected;
            await SelectedChanged.InvokeAsync(Selected);
            await OnClick.InvokeAsync(e);
        }
    }
}

namespace Telerik.Blazor.Components.Common.Editors
{
    /// <summary>A check box; a click flips Value and raises OnChange with it.</summary>
    public class TelerikBooleanCheckBox : ComponentBase
    {
        [Parameter] public bool Value { get; set; }
        [Parameter] public EventCallback<object> OnChange { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "input");
            b.AddAttribute(1, "type", "checkbox");
            b.AddAttribute(2, "disabled", !Enabled);
            b.AddAttribute(3, "checked", Value);
            b.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, async e =>
            {
                Value = e.Value is true;
                await OnChange.InvokeAsync(Value);
            }));
            b.SetUpdatesAttributeName("checked");
            b.CloseElement();
        }
    }
}
