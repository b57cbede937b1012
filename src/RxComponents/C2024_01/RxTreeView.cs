/*
 * Renders a list of root tree items, one RxTreeViewItem each, and owns the two actions that change
 * shared state: selection and drag-and-drop moves. Each item, however deep, forwards its drop and
 * click events up to this component. Here a drop rewires Parent and Children, and a click records
 * the item as SelectedItem before OnItemClick is raised. Re-rendering then passes the new
 * selection and structure back down to every item.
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

namespace JalveTec.RxComponents.C2024_01
{
    public class RxTreeView : ComponentBase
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
        public List<RxTreeItemData> Items { get; set; } = new();

        [Parameter]
        public EventCallback<RxTreeItemData> OnItemClick { get; set; }

        // BOM 보기 여부
        [Parameter]
        public bool IsBomView { get; set; } = false;

        // 선택된 아이템
        private RxTreeItemData SelectedItem { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "rx-tree-view");
            foreach (var item in Items)
            {
                __builder.OpenComponent<RxTreeViewItem>(2);
                __builder.AddComponentParameter(3, "Item", item);
                __builder.AddComponentParameter(4, "OnItemDrop", EventCallback.Factory.Create<RxTreeItemEvent>(this, HandleItemDrop));
                __builder.AddComponentParameter(5, "OnItemClick", EventCallback.Factory.Create<RxTreeItemData>(this, HandleItemClick));
                // Selection lives here rather than in the items, so one click removes the
                // highlight from the previously selected item wherever it sits in the tree.
                __builder.AddComponentParameter(6, "SelectedItem", SelectedItem);
                __builder.AddComponentParameter(7, "IsBomView", IsBomView);
                __builder.CloseComponent();
            }
            __builder.CloseElement();
        }

        private void HandleItemDrop(RxTreeItemEvent e)
        {
            var draggedItem = e.Source;
            var targetItem = e.Target;

            // Dropping an item onto itself or onto one of its own descendants is ignored.
            var ancestor = targetItem.Parent;
            while (ancestor != null && ancestor != draggedItem) ancestor = ancestor.Parent;
            // Example: dragging A onto its grandchild C walks C.Parent = B, then B.Parent = A. The
            // walk stops at the dragged item and the move is skipped. Dragging onto an unrelated
            // node walks up to a null Parent and the move goes ahead.
            if (draggedItem != targetItem && ancestor == null)
            {
                // 기존 부모에서 제거 (부모가 없으면 최상위 목록에서)
                (draggedItem.Parent?.Children ?? Items).Remove(draggedItem);

                // 새로운 부모에 추가
                targetItem.Children.Add(draggedItem);
                // Parent must change together with the lists, because both the next removal and
                // the ancestor walk read it.
                draggedItem.Parent = targetItem;
            }
            // Re-renders even when the drop was ignored.
            StateHasChanged();
        }
        private async Task HandleItemClick(RxTreeItemData item)
        {
            // Set before the callback, so a re-render caused by the parent's handler already shows
            // the new selection.
            SelectedItem = item;
            await OnItemClick.InvokeAsync(item);
        }
    }
}
