/*
 * Says where the grid cursor sits: nowhere, on a whole row, or on a cell.
 */
namespace JalveTec.RxComponents.C2024._01 {
  public enum RwDataGridCursorMode {
    None,
    Row,
    Cell,
  }
}
