/*
 * Plain data holders with no behaviour: CalendarEvent keeps an event's id, title, type, start and
 * end as strings, with a background colour that defaults to "green" and a hold flag kept as the
 * text "false"; DropdownMenu keeps one menu entry with a numeric order and a date string.
 */
using System;
using System.Runtime.CompilerServices;

#nullable enable
namespace JalveTec.RxComponents.C2024._01
{
    public class CalendarEvent
    {
        public string Id { get; set; } = "";
        public string Title { get; set; } = "";
        public string Start { get; set; } = "";
        public string End { get; set; }

        public string Type { get; set; } = "";
        public string BgColor { get; set; } = "green";
        public string IsHoldItem { get; set; } = "false";

        public string DisplayContent1 { get; set; }
        public string DisplayContent2 { get; set; }
    }

    public class DropdownMenu
    {
        public int MenuID { get; set; }
        public string MenuCode { get; set; }
        public string MenuName { get; set; }
        public int OrderBy { get; set; }
        public string DateStr { get; set; }
    }
}
