/*
 * Lists the page layout choices: Default, Empty or IFrame.
 */
namespace JalveTec.Models {
  public enum AppLayoutType {
    Default, Empty, IFrame,

  }
}
