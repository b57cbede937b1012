/*
 * Wraps the currently selected menu entry for passing between components.
 */
namespace JalveTec.Models
{
    public class MenuInfo
    {
        public MenuModel SelectedMenu { get; set; }

    }
}
