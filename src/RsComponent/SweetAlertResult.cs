/*
 * Lists dialog outcomes; Confirmed is 0 and the default, and Unknown is fixed at 99.
 */
namespace JalveTec.RsComponent {
  public enum SweetAlertResult {
    Confirmed,
    Denied,
    Dismissed,
    Unknown = 99
  }
}
