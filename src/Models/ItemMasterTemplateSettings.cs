/*
 * Settings that pair an arbitrary Tag object with an item-click delegate.
 */
using System;

namespace JalveTec.Models
{
    public class ItemMasterTemplateSettings
    {
        public object Tag { get; set; }
        public Delegate OnItemClick { get; set; }
    }
}
