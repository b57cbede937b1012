namespace JalveTec.RsComponent {
  /// <summary>
  /// Custom is last; adding sizes before it shifts stored numeric values.
  /// </summary>
  public enum RsControlSize {
    /// <summary>
    /// default size
    /// </summary>
    Normal,
    /// <summary>
    /// smallest
    /// </summary>
    Small,
    Custom
  }
  public enum RsControlStyle {
    /// <summary>
    /// original control style
    /// </summary>
    Basic,
    /// <summary>
    /// has background color
    /// </summary>
    Solid,
    /// <summary>
    /// has not background color
    /// </summary>
    Transparent
  }
  /// <summary>
  /// Minimal is zero, so a grid without an explicit style gets Minimal.
  /// </summary>
  public enum RsGridStyle {
    /// <summary>
    /// go to parent size,and fit width
    /// </summary>
    Minimal,
    /// <summary>
    /// has simple border
    /// </summary>
    SimpleBorder,
    /// <summary>
    /// the background color of cell is caculated automatically
    /// </summary>
    Striped,
    /// <summary>
    /// has table style
    /// </summary>
    Table
  }
  /// <summary>
  /// Basic is zero; CellEditor must be chosen explicitly to enable cell editing.
  /// </summary>
  public enum RsGridModes {
    /// <summary>
    /// basic mode
    /// </summary>
    Basic,
    /// <summary>
    /// advanced mode
    /// </summary>
    CellEditor
  }

  /// <summary>
  /// Single is zero and is the picker used when no type is set.
  /// </summary>
  public enum RsDatePickerTypes {
    Single,
    Range,
    RangeWithTime,
    RangePredefined,
    Flatpickr
  }

  /// <summary>
  /// Textbox is zero; reordering members changes values of any persisted numbers.
  /// </summary>
  public enum RsTextBoxTypes {
    Textbox,
    TextArea,
    TelerikTextBox,
    Password,
    Numeric,
    Html,
    Masked,
    TimePicker,
    LongTimePicker
  }

  public enum RsButtonTypes {
    Button,
    Submit,
    Reset,
  }

  public enum RsChartSeriesType {
    Column,
    Line,
    Pie,
    Bar
  }

  public enum RsDrawerSize {
    Lg,
    Md,
    Sm
  }
}
