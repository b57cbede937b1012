/*
 * Lists the editing styles for the data grid, with None (0) as the default.
 */
namespace JalveTec.RxComponents.C2024._01 {
  public enum RwDataGridEditorMode {
    None,
    LikeExcel,
    InLine,
    InCell,
    InRow
  }
}
