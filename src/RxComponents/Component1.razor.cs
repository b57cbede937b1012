/*
 * Renders a fixed block of markup: a descriptive div, then a table whose header row has five
 * labels, then a table whose body row has six empty cells. ItemsSource and Columns can be set from
 * outside, but the render tree does not read them, so the output is the same whatever they hold.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using RxMES.Core.Model.System;
using JalveTec.Common.Services;
using JalveTec.Services;

namespace JalveTec.RxComponents
{
    public class Component1 : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<div class=\"my-component\">\r\n    This component is defined in the <strong>JalveTec.RxComponents</strong> library.\r\n</div>\r\n\r\n");
            __builder.AddMarkupContent(1, "<table><thead><tr><th>t1</th>\r\n            <th>t2</th>\r\n            <th>t3</th>\r\n            <th>t4</th>\r\n            <th>t5</th></tr></thead></table>\r\n");
            __builder.AddMarkupContent(2, "<table><tbody><tr><td></td>\r\n            <td></td>\r\n            <td></td>\r\n            <td></td>\r\n            <td></td>\r\n            <td></td></tr></tbody></table>");
        }

        public IEnumerable<object> ItemsSource { get; set; }

        public IEnumerable<EntityFieldDetail> Columns { get; set; }

        /// <summary>
        /// Task.Yield returns control to the caller first, and StateHasChanged then queues a
        /// re-render; with static markup that re-render draws the same content again.
        /// </summary>
        public async Task DataBind()
        {
            await Task.Yield();
            StateHasChanged();
        }

        [Inject]
        private AppDataService AppDataSvc { get; set; } = null;

        [Inject]
        private CommonJSRuntime JS { get; set; } = null;
    }
}
