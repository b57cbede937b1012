/*
 * Optional start and end dates reported by a date picker.
 */
using RxMES.Core.Model.System;
using System;

namespace JalveTec.RsComponent
{
    public class RsDatePickerArgs
    {
        public DateTime? FrDate { get; set; }
        public DateTime? ToDate { get; set; }
    }
}
