// Stand-in for Telerik UI for Blazor (not served here): TelerikPager, written from the library's callers only.
// Previous / page number / next buttons (ten numbers at a time) and the shown range; a click raises PageChanged.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telerik.Blazor.Components
{
    public class TelerikPager : ComponentBase
    {
        [Parameter] public int Total { get; set; }
        [Parameter] public int PageSize { get; set; }
        /// <summary>1-based.</summary>
        [Parameter] public int Page { get; set; }
        [Parameter] public EventCallback<int> PageChanged { get; set; }
        [Parameter] public string Class { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            int size = PageSize > 0 ? PageSize : Math.Max(Total, 1);
            int pages = Math.Max(1, (Total + size - 1) / size);
            int page = Math.Clamp(Page, 1, pages);
            // This stub always shows ten page numbers per group and has no ButtonCount parameter.
            // Telerik's pager sets that count with ButtonCount, which defaults to ten.
            int first = (page - 1) / 10 * 10 + 1, last = Math.Min(first + 9, pages);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", $"k-pager {Class}");
            builder.AddAttribute(2, "style", "display:flex;align-items:center;gap:4px;padding:4px");
            builder.AddContent(3, Button("‹", page - 1, page > 1, false));
            for (int n = first; n <= last; n++)
                builder.AddContent(4, Button(n.ToString(), n, true, n == page));
            builder.AddContent(5, Button("›", page + 1, page < pages, false));
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "k-pager-info");
            builder.AddAttribute(8, "style", "margin-left:auto");
            builder.AddContent(9, Total == 0 ? "0 - 0 / 0" : $"{(page - 1) * size + 1} - {Math.Min(page * size, Total)} / {Total}");
            builder.CloseElement();
            builder.CloseElement();
        }

        private RenderFragment Button(string text, int target, bool enabled, bool selected) => builder =>
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", selected ? "k-button k-selected" : "k-button");
            builder.AddAttribute(3, "style", selected ? "font-weight:bold" : null);
            builder.AddAttribute(4, "disabled", !enabled);
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoAsync(target)));
            builder.AddContent(6, text);
            builder.CloseElement();
        };

        private async Task GoAsync(int page)
        {
            Page = page;
            await PageChanged.InvokeAsync(page);
        }
    }
}
