/*
 * Gives the validation state of an input, with None (0) as the default.
 */
namespace JalveTec.RsComponent {
  public enum ValidStatus {
    None, IsValid, IsInvalid
  }
}
