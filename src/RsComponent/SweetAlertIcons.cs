/*
 * Lists the icon choices for an alert dialog, numbered 0 to 4.
 */
namespace JalveTec.RsComponent {
  public enum SweetAlertIcons {
    Success,
    Error,
    Warning,
    Info,
    Question
  }
}
