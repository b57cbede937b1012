/*
 * Enumerates menu entry kinds, whether a page shows its title, and which app is in use.
 */
namespace JalveTec.Models {
  public enum MenuModelTypes {
    /// <summary>
    /// 일반 Menu Item
    /// </summary>
    Item,
    Heading,
    Separator,
    Todo
  }


  public enum ShowPageTitle {
    Show, Hide
  }

  public enum JalvetecApps {
    None, AbleMes, Teams, Cloud, Mail
  }
}
