/*
 * Lists the input kinds a text box can render, plus a column's sort state.
 */
using System;

namespace JalveTec.RxComponents.C2024._01 {
  public enum RwTextBoxType {
    TextBox,
    Decimal,
    Int,
    DateTime,
    Date,
    DatePicker,
    DateRangePicker,
    Textarea,
    Password,
    Switch,
    RadioGroup,
    Quill,
    CheckBox,
    GridDecimal,
    DateTimeRangePicker
  }

  /// <summary>
  /// Clear is 0, so an unset sort value reads as cleared.
  /// </summary>
  public enum RwGridColumnSort {
    Clear, Asc, Desc
  }
}
