/*
 * Lists popup outcomes and lookup kinds; outcomes run from 0 to 3, with Unknown fixed at 99.
 */
namespace JalveTec.RsComponent {
  public enum RxGridPopupResult {
    Wating,
    Confirmed,
    Denied,
    Dismissed,
    Unknown = 99
  }

  public enum RxGridPopupType {
    ItemMasters, GroupCodes, Customer, Other
  }
}
