/*
 * Base class for Rs Blazor components, giving each instance a generated id and the shared
 * parameters for settings, size, required state, validation message and title.
 */
using Microsoft.AspNetCore.Components;
using RxMES.Core.Model.Base;
using RxMES.Core.Model.System;
using System.Net.Http;

namespace JalveTec.RsComponent
{
    public class RsComponentBase : ComponentBase
    {
        [Parameter]
        public string ID { get; set; } = $"R-{shortid.ShortId.Generate()}";

        [Parameter]
        public RsComponentSetting Settings { get; set; }

        [Parameter]
        public RsControlSize ControlSize { get; set; } = RsControlSize.Normal;

        [Parameter]
        public bool IsRequired { get; set; }

        [Parameter]
        public string ValiationMessage { get; set; }


        [Parameter]
        public string Title { get; set; } = null;


        /// <summary>
        /// Assigns Title from code; a later parameter update from the parent can overwrite it.
        /// </summary>
        public void SetTilte(string title)
        {
            this.Title = title;
        }


        /// <summary>
        /// Not a parameter, so only code can change it.
        /// </summary>
        public string TitleClass { get; set; } = " w-f-pred w-f-12 fw-600 text-dark";
    }
}
