/*
 * Text entered in a text box together with an integer code.
 */
using RxMES.Core.Model.System;

namespace JalveTec.RsComponent
{
    public class RsTextBoxArgs
    {
        public string Text { get; set; }
        public int Code { get; set; }
    }
}
