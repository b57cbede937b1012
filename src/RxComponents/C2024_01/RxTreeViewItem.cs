/*
 * Renders one tree node and, recursively, its expanded children, each as another instance of
 * itself. The row shows either a BOM layout or a plain name with a count badge. The BOM layout has
 * a level label coloured by GetLvlColor, code, name, DeAttr01 with its unit, and version. Clicks
 * and drops are not acted on here; they go out through OnItemClick and OnItemDrop, which nested
 * nodes pass along, so they reach the handlers of the root RxTreeView. Drag state is shared
 * between nodes through a static table keyed by each circuit's JS runtime, and the expand flag is
 * stored on the item data itself.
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
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using JalveTec.Services;
using JalveTec.Common.Services;
using JalveTec.RxComponents._keenthemes;
using JalveTec.RxComponents.C2024._01;
using Microsoft.JSInterop;
using System.Threading.Tasks;
using System.Linq;

namespace JalveTec.RxComponents.C2024_01
{
    public class RxTreeViewItem : ComponentBase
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

        [Parameter]
        public RxTreeItemData Item { get; set; }

        [Parameter]
        public RxTreeItemData SelectedItem { get; set; }

        [Parameter]
        public EventCallback<RxTreeItemEvent> OnItemDrop { get; set; }

        [Parameter]
        public EventCallback<RxTreeItemData> OnItemClick { get; set; }
        [Parameter]
        public bool IsBomView { get; set; } = false;

        [Parameter]
        public bool IsReadOnly { get; set; }

        [Inject]
        private CommonJSRuntime JSRuntime { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            // The selected class follows whatever SelectedItem the root passes down, compared with
            // ==. has-children depends only on Children being non-empty, not on whether the node
            // is expanded.
            __builder.AddAttribute(1, "class", "rx-tree-view-item cursor-pointer " + (Item.Children.Any() ? "has-children" : "") + " " + (Item == SelectedItem ? "selected" : ""));
            __builder.AddAttribute(2, "draggable", "true");
            // Every node is draggable; starting a drag only records the item, and the move happens
            // when another node receives the drop.
            __builder.AddAttribute(3, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => HandleDragStart(Item)));
            __builder.AddAttribute(4, "ondragover", EventCallback.Factory.Create<DragEventArgs>(this, () => HandleDragOver(Item)));
            __builder.AddAttribute(5, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => HandleDrop(Item)));
            __builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleClick(Item)));
            __builder.AddAttribute(7, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => HandleContextMenu(e, Item)));
            // Suppresses the browser's own context menu, so a right-click only runs
            // HandleContextMenu.
            __builder.AddEventPreventDefaultAttribute(8, "oncontextmenu", true);
            // The two branches repeat the toggle markup but use separate sequence numbers, since
            // the render-tree diff needs each source position to keep its own number.
            if (IsBomView)
            {
                // Computed once per render and reused for the level text, the code and name band,
                // the separator and the version pill.
                string lvlColor = GetLvlColor(Item.Level);
                __builder.OpenElement(9, "div");
                __builder.AddAttribute(10, "class", "item-content");
                __builder.OpenElement(11, "span");
                __builder.AddAttribute(12, "class", "toggle d-flex align-items-center");
                // The toggle sits inside the row, and the row's onclick still receives the
                // bubbling click. Expanding or collapsing therefore also runs HandleClick, unless
                // the node is read-only.
                __builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleExpand));
                if (Item.Children.Any())
                {
                    if (Item.IsExpanded)
                        __builder.AddMarkupContent(14, "<i class=\"fa-light fa-square-minus\"></i>");
                    else
                        __builder.AddMarkupContent(15, "<i class=\"fa-duotone fa-solid fa-square-plus\"></i>");
                }
                else
                {
                    // Leaf nodes show a dot instead of a toggle icon. Clicking it still flips
                    // IsExpanded, which changes nothing visible without children.
                    __builder.AddMarkupContent(16, "<span class=\"ps-4\">·</span>");
                }
                __builder.CloseElement();
                __builder.OpenElement(17, "div");
                __builder.AddAttribute(18, "class", "px-5 text-center fw-bold");
                __builder.AddAttribute(19, "style", "color:" + lvlColor);
                __builder.OpenElement(20, "span");
                __builder.AddContent(21, "Lv. ");
                // The level is written as a number after "Lv. ", so level 2 reads "Lv. 2" in the
                // level colour.
                __builder.AddContent(22, Item.Level);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(23, "div");
                __builder.AddAttribute(24, "class", "text-center text-light");
                __builder.AddAttribute(25, "style", "background-color:" + lvlColor);
                __builder.OpenElement(26, "span");
                __builder.AddAttribute(27, "class", "ps-5 pe-2 fs-6");
                __builder.AddContent(28, Item.Code);
                __builder.CloseElement();
                __builder.AddMarkupContent(29, "\r\n                    ");
                __builder.AddMarkupContent(30, "<span class>·</span>\r\n                    ");
                __builder.OpenElement(31, "span");
                __builder.AddAttribute(32, "class", "ps-2 pe-5 fs-6");
                __builder.AddContent(33, Item.Name);
                __builder.CloseElement();
                __builder.CloseElement();
                // Level 0 nodes show only level, code and name; the quantity, unit and version
                // parts appear from level 1 upward.
                if (Item.Level > 0)
                {
                    __builder.OpenElement(34, "span");
                    __builder.AddAttribute(35, "class", "ps-2");
                    __builder.AddAttribute(36, "style", "color:" + lvlColor);
                    __builder.AddMarkupContent(37, "·");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(38, "\r\n                ");
                    __builder.OpenElement(39, "div");
                    __builder.AddAttribute(40, "class", "px-2 text-center fw-bold");
                    __builder.AddAttribute(41, "style", "color:" + lvlColor);
                    __builder.AddMarkupContent(42, "<span class=\"fs-8\">소요량</span>\r\n                    ");
                    __builder.OpenElement(43, "span");
                    __builder.AddAttribute(44, "class", "ps-2 fs-8");
                    // Shows grouped digits and at most six decimals, with trailing zeros dropped:
                    // under a comma-grouping culture 1234.5 shows as "1,234.5" and 2 shows as "2".
                    __builder.AddContent(45, string.Format("{0:#,0.######}", Item.DeAttr01));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(46, "\r\n                    ");
                    __builder.OpenElement(47, "span");
                    __builder.AddAttribute(48, "class", "ps-1 fs-8");
                    __builder.AddContent(49, Item.Unit);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    // A Version of 0 or below hides the pill.
                    if (Item.Version > 0)
                    {
                        __builder.OpenElement(50, "div");
                        __builder.AddAttribute(51, "class", "px-2 text-center text-light rounded-pill");
                        __builder.AddAttribute(52, "style", "background-color:" + lvlColor);
                        __builder.OpenElement(53, "span");
                        __builder.AddAttribute(54, "class", "px-2");
                        __builder.AddContent(55, "Ver. ");
                        __builder.AddContent(56, Item.Version);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                }
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(57, "div");
                __builder.AddAttribute(58, "class", "item-content");
                __builder.OpenElement(59, "span");
                __builder.AddAttribute(60, "class", "toggle d-flex align-items-center");
                __builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleExpand));
                if (Item.Children.Any())
                {
                    if (Item.IsExpanded)
                        __builder.AddMarkupContent(62, "<i class=\"fa-light fa-square-minus\"></i>");
                    else
                        __builder.AddMarkupContent(63, "<i class=\"fa-duotone fa-solid fa-square-plus\"></i>");
                }
                else
                {
                    __builder.AddMarkupContent(64, "<span class=\"ps-4\">·</span>");
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(65, "\r\n\r\n            ");
                __builder.OpenElement(66, "span");
                __builder.AddAttribute(67, "class", "item-name");
                __builder.AddContent(68, Item.Name);
                __builder.CloseElement();
                // A Count of zero or less shows no badge.
                if (Item.Count > 0)
                {
                    __builder.OpenElement(69, "span");
                    __builder.AddAttribute(70, "class", "badge badge-primary");
                    __builder.AddContent(71, Item.Count);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
            // Children render only when the node is expanded and has children; a collapsed subtree
            // creates no child components until it is expanded.
            if (Item.IsExpanded && Item.Children.Any())
            {
                __builder.OpenElement(72, "div");
                __builder.AddAttribute(73, "class", "children");
                foreach (var child in Item.Children)
                {
                    // Child nodes are the same component, so depth has no fixed limit and each
                    // child repeats this layout with its own Item.
                    __builder.OpenComponent<RxTreeViewItem>(74);
                    __builder.AddComponentParameter(75, "Item", child);
                    // Wrapping the parent's callback forwards each drop and click up one level at
                    // a time until it reaches the root tree's handlers. IsReadOnly is passed down
                    // here, but the root does not pass it, so top-level nodes use the default
                    // false.
                    __builder.AddComponentParameter(76, "OnItemDrop", EventCallback.Factory.Create<RxTreeItemEvent>(this, OnItemDrop));
                    __builder.AddComponentParameter(77, "OnItemClick", EventCallback.Factory.Create<RxTreeItemData>(this, OnItemClick));
                    __builder.AddComponentParameter(78, "SelectedItem", SelectedItem);
                    __builder.AddComponentParameter(79, "IsBomView", IsBomView);
                    __builder.AddComponentParameter(80, "IsReadOnly", IsReadOnly);
                    __builder.CloseComponent();
                }
                __builder.CloseElement();
            }
        }

        private void ToggleExpand()
        {
            // The flag lives on the shared data object, so expansion survives re-renders; the
            // re-render after the click event shows the change.
            Item.IsExpanded = !Item.IsExpanded;
        }

        /// <summary>
        /// Static, so the dragged item is shared across all instances, letting the drop target see
        /// what another node started dragging. It is kept per circuit (keyed by the circuit's own
        /// scoped JS runtime), so one user's drag never reaches another user's drop.
        /// </summary>
        static readonly ConditionalWeakTable<CommonJSRuntime, RxTreeItemData> DraggedItem = new();

        private void HandleDragStart(RxTreeItemData item)
        {
            // AddOrUpdate replaces any entry left by a drag that never ended in a drop, so only
            // the latest drag counts.
            DraggedItem.AddOrUpdate(JS, item);
        }

        /// <summary>
        /// Empty on purpose in terms of logic; no preventDefault is set for dragover here, and
        /// browsers need it before they fire drop: rs-grids.js prevents it for every tree node.
        /// </summary>
        private void HandleDragOver(RxTreeItemData item)
        {
        }

        private async Task HandleDrop(RxTreeItemData targetItem)
        {
            // A drop with no recorded drag on this circuit, such as one coming from outside the
            // tree, does nothing.
            if (DraggedItem.TryGetValue(JS, out var draggedItem))
            {
                await OnItemDrop.InvokeAsync(new RxTreeItemEvent { Source = draggedItem, Target = targetItem });
                // Removed after the callback, so a later drop without a new dragstart cannot
                // repeat the move. Dropping onto the dragged node itself still raises the event,
                // and the root ignores it.
                DraggedItem.Remove(JS);
            }
        }

        private async Task HandleClick(RxTreeItemData item)
        {
            // Read-only nodes ignore clicks, so they never become selected.
            if (IsReadOnly == true)
                return;

            await OnItemClick.InvokeAsync(item);
        }

        /// <summary>
        /// Records the pointer's viewport position from ClientX and ClientY and marks the menu open
        /// before re-rendering.
        /// </summary>
        private void HandleContextMenu(MouseEventArgs e, RxTreeItemData item)
        {
            showContextMenu = true;
            contextMenuX = e.ClientX;
            contextMenuY = e.ClientY;
            StateHasChanged();
        }

        /// <summary>
        /// Viewport coordinates of the last right-click, in CSS pixels.
        /// </summary>
        private double contextMenuX;
        private double contextMenuY;

        private void AddItem()
        {
            showContextMenu = false;
        }

        private void EditItem()
        {
            showContextMenu = false;
        }

        private void DeleteItem()
        {
            showContextMenu = false;
        }


        /// <summary>
        /// Set by a right-click and cleared by CloseContextMenu or by any of the three item
        /// actions.
        /// </summary>
        private bool showContextMenu = false;

        protected override async Task OnInitializedAsync()
        {
            // Register a JS event listener to close the context menu if clicked outside
            // (Try: while prerendering there is no JS, and the call must not fail the page)
            await JSRuntime.TryInvokeVoidAsync("window.addEventListener", "click", DotNetObjectReference.Create(this), nameof(CloseContextMenu));
        }

        /// <summary>
        /// Maps a level to a hex colour used for text and backgrounds. Levels 1 to 10 each have an
        /// entry, so level 3 gives "#800000". Level 0, negative levels and anything above 10 fall
        /// to the default "#000000", the same value as level 10.
        /// </summary>
        private string GetLvlColor(int level = 0)
        {
            string lvlbg = "#000000";

            switch (level)
            {
                case 1:
                    lvlbg = "#8B3A0E"; // Deep Brown
                    break;
                case 2:
                    lvlbg = "#005A5B"; // Rich Teal
                    break;
                case 3:
                    lvlbg = "#800000"; // Deep Red
                    break;
                case 4:
                    lvlbg = "#3A1B5A"; // Indigo Purple
                    break;
                case 5:
                    lvlbg = "#0B3D02"; // Dark Forest Green
                    break;
                case 6:
                    lvlbg = "#4B2E2A"; // Smoky Cocoa
                    break;
                case 7:
                    lvlbg = "#333333"; // Charcoal Gray
                    break;
                case 8:
                    lvlbg = "#001F5B"; // Yale Blue
                    break;
                case 9:
                    lvlbg = "#6D071A"; // Deep Crimson
                    break;
                case 10:
                    lvlbg = "#000000"; // Black
                    break;
                default:
                    lvlbg = "#000000";
                    break;
            }

            return lvlbg;
        }

        /// <summary>
        /// Called from browser script, so it must stay public and keep the JSInvokable attribute;
        /// the check avoids a re-render when no menu is open.
        /// </summary>
        [JSInvokable]
        public void CloseContextMenu()
        {
            // Only close the context menu if it's currently open
            if (showContextMenu)
            {
                showContextMenu = false;
                StateHasChanged();
            }
        }
    }

}
