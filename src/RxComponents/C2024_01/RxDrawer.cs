/*
 * Renders a side drawer whose open state is a bound parameter. BuildRenderTree turns IsOpen,
 * Position and Width into CSS classes and an inline width. OpenDrawer and CloseDrawer let a parent
 * holding a component reference change that state from code and report it back through
 * IsOpenChanged, which keeps a two-way @bind-IsOpen in step. The drawer body is whatever
 * ChildContent the parent passes.
 */
using BlazorDownloadFile;
using Faker;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using RxMES.Core;
using Telerik.Blazor.Components;
using Microsoft.AspNetCore.Components.Server.Circuits;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using JalveTec.Services;
using JalveTec.Common.Services;
using JalveTec.RxComponents._keenthemes;
using JalveTec.RxComponents.C2024._02;
using System.Linq.Dynamic.Core;

namespace JalveTec.RxComponents.C2024_01
{
    public class RxDrawer : BaseComponent
    {
        [Inject]
        private AppDataService AppDataSvc { get; set; } = default!;
        [Inject]
        private IBlazorDownloadFileService DownFileService { get; set; } = default!;
        [Inject]
        private NavigationManager NavManager { get; set; } = default!;
        [Inject]
        private CommonJSRuntime JS { get; set; } = default!;
        [Inject]
        private JalveTec.RxComponents._keenthemes.IKTTheme KTTheme { get; set; } = default!;

        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter] public string Id { get; set; }
        [Parameter] public bool IsOpen { get; set; }
        [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }

        [Parameter] public string Width { get; set; } = "300px";
        [Parameter] public string Position { get; set; } = "right"; // Default right
        /// <summary>
        /// Only "left", in any letter case, yields the left class; every other value, such as
        /// "Right" or "top", falls back to "right".
        /// </summary>
        private string PositionClass => Position.ToLower() == "left" ? "left" : "right";

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            // With IsOpen true and Position "left" the class reads "rx-drawer open left"; when
            // closed, the empty slot leaves a double space, as in "rx-drawer  left".
            __builder.AddAttribute(1, "class", "rx-drawer " + (IsOpen ? "open" : "") + " " + PositionClass);
            __builder.AddAttribute(2, "style", "width: " + Width + ";");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "rs-drawer-content");
            __builder.AddContent(5, ChildContent);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        public async Task OpenDrawer()
        {
            // The guard means a call on an already open drawer neither re-renders nor raises
            // IsOpenChanged again, so listeners hear each change once; CloseDrawer keeps the same
            // rule for the closed state.
            if (IsOpen == false)
            {
                IsOpen = true;
                StateHasChanged();
                await IsOpenChanged.InvokeAsync(IsOpen);
            }
        }

        public async Task CloseDrawer()
        {
            if (IsOpen == true)
            {
                IsOpen = false;
                StateHasChanged();
                await IsOpenChanged.InvokeAsync(IsOpen);
            }
        }
    }
}
