/*
 * Describes one navigation menu entry that can nest further entries, linking back to its parent
 * through MainMenu and downward through SubMenus. Entries start hidden and displayed as items
 * unless set otherwise.
 */
using RxMES.Core.Model.Base;
using System.Collections.Generic;

namespace JalveTec.Models
{
    public class MenuModel
    {
        public string MenuCode { get; set; }
        public string Title { get; set; }
        public string Heading { get; set; }
        public MenuModel MainMenu { get; set; }
        public bool IsSubMenu { get; set; }
        /// <summary>
        /// Defaults to false, so a new entry stays hidden until explicitly made visible.
        /// </summary>
        public bool IsVisible { get; set; } = false;
        public string Link { get; set; }
        public string Icon { get; set; }
        public string MenuIcon { get; set; }
        public string Category { get; set; }
        public MenuModelTypes DisplayType { get; set; } = MenuModelTypes.Item;
        /// <summary>
        /// Starts empty rather than null, so callers can add children at once.
        /// </summary>
        public List<MenuModel> SubMenus { get; set; } = new List<MenuModel>();
        public bool IsWindow { get; set; }
        public ProgramMenuV2 MenuItem { get; set; }
    }
}
