/*
 * Lists grid row selection modes: none, or a single row.
 */
namespace JalveTec.RsComponent {
  public enum RxGridSelectionMode {
    None,
    SingleRow
  }
}
