/*
 * Renders a pager bar as a hand-built Blazor render tree: first, previous, next and last buttons
 * around a block of up to five numbered page buttons, a status area with counts, and a page-size
 * combo box. Page count, the current block and button states are computed properties over
 * ItemsCount, PageSize and CurrentPage, so each render recomputes them from the latest parameters.
 * Every page button goes through OnPageSelected, which drops out-of-range pages, updates
 * CurrentPage and raises PageSelected. Picking a size in the combo raises PageSizeChanged with the
 * parsed number. The combo is bound to a small view model whose PageSize string is seeded after
 * the first render and re-synced whenever the PageSize parameter changes, tracked through
 * _previousPageSize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using JalveTec.RxComponents.C2024._01;
using JalveTec.RxComponents._2024._01;

namespace JalveTec.RxComponents.C2024_01
{
    public class RwPager : BaseComponent
    {
        [Parameter] public int ItemsCount { get; set; }
        [Parameter] public string SubItemsTitle { get; set; }
        [Parameter] public int SubItemsCount { get; set; }
        [Parameter] public int CurrentPage { get; set; } = 1;
        [Parameter] public int PageSize { get; set; }
        [Parameter] public EventCallback<int> PageSelected { get; set; }
        [Parameter] public EventCallback<int> PageSizeChanged { get; set; }

        /// <summary>
        /// Rounds up so a partial last page counts: ItemsCount 83 with PageSize 10 gives 9 pages.
        /// With ItemsCount 0 this is 0, which leaves no numbered buttons and makes every click a
        /// no-op in OnPageSelected.
        /// </summary>
        private int TotalPages => (int)Math.Ceiling((double)ItemsCount / PageSize);
        private int MaxPageButtonsToShow => 5; // Set a fixed number of page buttons to display
        /// <summary>
        /// Integer division snaps to the first page of the block of five holding CurrentPage: page
        /// 7 gives (6 / 5) * 5 + 1 = 6, and pages 1 to 5 all give 1.
        /// </summary>
        private int CurrentPageRangeStart => ((CurrentPage - 1) / MaxPageButtonsToShow) * MaxPageButtonsToShow + 1;
        /// <summary>
        /// Clamped to TotalPages so the last block can be short: with 9 pages and start 6 the block
        /// is 6 to 9.
        /// </summary>
        private int CurrentPageRangeEnd => Math.Min(CurrentPageRangeStart + MaxPageButtonsToShow - 1, TotalPages);

        private bool IsPreviousRangeDisabled => CurrentPageRangeStart <= 1;
        private bool IsNextRangeDisabled => CurrentPageRangeEnd >= TotalPages;

        /// <summary>
        /// Tested with equality only, so when TotalPages is 0 these stay enabled; OnPageSelected
        /// then rejects the click.
        /// </summary>
        private bool IsNextPageDisabled => CurrentPage == TotalPages;
        private bool IsLastPageDisabled => CurrentPage == TotalPages;
        private bool IsFirstPageDisabled => CurrentPage == 1;
        private bool IsPreviousPageDisabled => CurrentPage == 1;

        /// <summary>
        /// Holds the page size as a string because the combo's option Values are strings and the
        /// combo writes through the Path "PageSize".
        /// </summary>
        public class ViewModel
        {
            public string PageSize { get; set; }
        }
        private RwComboBox RwCombo;

        private ViewModel ItemSource { get; set; } = new ViewModel();
        /// <summary>
        /// Each option uses the same numeric string for Label and Value, so the selected Value can
        /// be parsed straight to an int in OnPageSizeChanged.
        /// </summary>
        private List<RwCommonItemOption> PageSizeItems = new List<RwCommonItemOption>()
    {
        new RwCommonItemOption() { Label = "10", Value = "10" },
        new RwCommonItemOption() { Label = "20", Value = "20" },
        new RwCommonItemOption() { Label = "30", Value = "30" },
        new RwCommonItemOption() { Label = "40", Value = "40" },
        new RwCommonItemOption() { Label = "50", Value = "50" },
        new RwCommonItemOption() { Label = "100", Value = "100" },
        new RwCommonItemOption() { Label = "200", Value = "200" },
        new RwCommonItemOption() { Label = "500", Value = "500" },
    };

        private List<RwCommonItemOption> SelectedPageSizeItems = new List<RwCommonItemOption>();

        [Inject] private JalveTec.Services.AppDataService AppDataSvc { get; set; } = null;
        [Inject] private IBlazorDownloadFileService DownFileService { get; set; } = null;
        [Inject] private NavigationManager NavManager { get; set; } = null;
        [Inject] private Common.Services.CommonJSRuntime JS { get; set; } = null;
        [Inject] private JalveTec.RxComponents._keenthemes.IKTTheme KTTheme { get; set; } = null;

        /// <summary>
        /// Sequence numbers are fixed per source position, which the renderer's diff relies on; the
        /// loop below reuses 17 to 21 for every page button.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dock-wpanel rw-pager overflow-hidden hide-parent");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "dock-content ");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "rw-pager-content d-flex gap-3");

            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "class", "hide-w-500px btn btn-min btn-secondary py-3 px-2 w-30px w-f-pred w-fs-12");
            // Each button passes its target page to OnPageSelected, which ignores pages below 1 or
            // above TotalPages, so the disabled attributes are not the only guard.
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPageSelected(1)));
            builder.AddAttribute(9, "disabled", IsFirstPageDisabled);
            builder.AddMarkupContent(10, "<i class=\"bi bi-chevron-bar-left\"></i>");
            builder.CloseElement();
            builder.AddMarkupContent(11, " ");

            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "class", "btn btn-min btn-secondary py-3 px-2 w-30px w-f-pred w-fs-12");
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPageSelected(CurrentPage - 1)));
            builder.AddAttribute(15, "disabled", IsPreviousPageDisabled);
            builder.AddMarkupContent(16, "<i class=\"bi bi-chevron-left\"></i>");
            builder.CloseElement();

            // Yields nothing when the range end is below its start, such as when there are no
            // items.
            foreach (var page in GetPageNumbers())
            {
                builder.OpenElement(17, "button");
                builder.AddAttribute(18, "class", "hide-w-500px btn btn-min btn-secondary btn-active-dark px-2 w-35px w-f-pred w-fs-12 " + GetButtonClass(page));
                // The foreach variable is a fresh variable in each iteration, so each lambda keeps
                // its own page number.
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPageSelected(page)));
                builder.OpenElement(20, "span");
                builder.AddContent(21, page);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "class", "btn btn-min btn-secondary py-3 px-2 ps-3 w-30px w-f-pred w-fs-12 ");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPageSelected(CurrentPage + 1)));
            builder.AddAttribute(25, "disabled", IsNextPageDisabled);
            builder.AddMarkupContent(26, "<i class=\"bi bi-chevron-right\"></i>");
            builder.CloseElement();
            builder.AddMarkupContent(27, " ");

            builder.OpenElement(28, "button");
            builder.AddAttribute(29, "class", "hide-w-500px btn btn-min btn-secondary py-3 px-2 ps-3 w-30px w-f-pred w-fs-12");
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPageSelected(TotalPages)));
            builder.AddAttribute(31, "disabled", IsLastPageDisabled);
            builder.AddMarkupContent(32, "<i class=\"bi bi-chevron-bar-right\"></i>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(33, " ");

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "dock-right");
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "rw-pager-status d-flex gap-3 w-f-pred w-fs-12 align-items-center h-100");

            // The sub-item block is only rendered when SubItemsCount is positive; SubItemsTitle is
            // shown as given.
            if (SubItemsCount > 0)
            {
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "hide-w-700px");
                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", "text-gray-600");
                builder.AddContent(42, SubItemsTitle);
                builder.CloseElement();
                builder.AddMarkupContent(43, " ");
                builder.OpenElement(44, "span");
                builder.AddAttribute(45, "class", "fw-600");
                builder.AddContent(46, SubItemsCount);
                builder.AddMarkupContent(47, " 건");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "hide-w-700px");
            // Marked d-none, so the item count is present in the markup but not shown.
            builder.AddMarkupContent(50, "<span class=\"text-gray-600 d-none\">아이템</span> ");
            builder.OpenElement(51, "span");
            builder.AddAttribute(52, "class", "fw-600 d-none");
            builder.AddContent(53, ItemsCount);
            builder.AddMarkupContent(54, " 건");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(55, " ");

            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "hide-w-700px d-none");
            builder.AddMarkupContent(58, "<span class=\"text-gray-600\">페이지</span> ");
            builder.OpenElement(59, "span");
            builder.AddAttribute(60, "class", "fw-600");
            builder.AddContent(61, CurrentPage);
            builder.AddContent(62, " / ");
            builder.AddContent(63, TotalPages);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(64, " ");

            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "dock-right d-flex justify-content-end px-5 ");
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "hide-w-600px rw-pager-status d-flex gap-3 w-f-pred w-fs-12 align-items-center");

            // The combo edits ItemSource.PageSize through Path and reports changes to
            // OnPageSizeChanged; the captured reference lets OnBaseParametersSetAsync tell whether
            // the first render has happened.
            builder.OpenComponent<RwComboBox>(69);
            builder.AddComponentParameter(70, "ItemsSource", PageSizeItems);
            builder.AddComponentParameter(71, "ItemSource", ItemSource);
            builder.AddComponentParameter(72, "Path", "PageSize");
            builder.AddComponentParameter(73, "Class", "w-75px h-30px");
            builder.AddComponentParameter(74, "DisplayField", "Label");
            builder.AddComponentParameter(75, "ValueField", "Value");
            builder.AddComponentParameter(76, "UseFilter", false);
            builder.AddComponentParameter(77, "UseClearButton", false);
            builder.AddComponentParameter(78, "UseDropdownButton", false);
            builder.AddComponentParameter(79, "ValueChanged", EventCallback.Factory.Create<RxComboBoxEvent>(this, OnPageSizeChanged));
            builder.AddComponentReferenceCapture(80, value => RwCombo = (RwComboBox)value);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// On the first render only, yields once, records the current PageSize as the last one
        /// seen, writes it into the combo's model as text and re-renders so the combo shows it.
        /// </summary>
        protected override async Task OnBaseAfterRenderAsync(bool firstRender)
        {
            await base.OnBaseAfterRenderAsync(firstRender);

            if (firstRender)
            {
                await Task.Delay(0);
                _previousPageSize = PageSize;
                ItemSource.PageSize = PageSize.ToString();
                PagerUpdate();
                await InvokeAsync(StateHasChanged);
            }

        }

        /// <summary>
        /// RwCombo is null until the first render captures it, so before that the seeding is left
        /// to OnBaseAfterRenderAsync. Afterwards, a PageSize parameter that differs from the last
        /// one seen is copied into the combo's model and a render is requested, so the combo
        /// follows changes made by the parent.
        /// </summary>
        protected override async Task OnBaseParametersSetAsync()
        {
            if (RwCombo != null && PageSize != _previousPageSize)
            {
                PagerUpdate();
                _previousPageSize = PageSize;
                this.ItemSource.PageSize = _previousPageSize.ToString();
                await InvokeAsync(StateHasChanged);
            }

            await base.OnBaseParametersSetAsync();
        }

        private IEnumerable<int> GetPageNumbers()
        {
            // The count is clamped at zero because Enumerable.Range throws on a negative count;
            // with start 6 and end 9 this yields 6, 7, 8, 9.
            return Enumerable.Range(CurrentPageRangeStart, Math.Max(0, CurrentPageRangeEnd - CurrentPageRangeStart + 1));
        }

        private string GetButtonClass(int pageNumber)
        {
            // Only the button for CurrentPage gets the active class; all others get an empty
            // suffix.
            return pageNumber == CurrentPage ? "active" : "";
        }

        private int _previousPageSize;
        /// <summary>
        /// Sets CurrentPage locally before notifying the parent so the next render highlights the
        /// new page; a CurrentPage parameter passed back by the parent overwrites it on the next
        /// parameter set.
        /// </summary>
        private async Task OnPageSelected(int pageNumber)
        {
            if (pageNumber < 1 || pageNumber > TotalPages) return;

            CurrentPage = pageNumber;

            await PageSelected.InvokeAsync(pageNumber);

        }

        /// <summary>
        /// A positive direction moves to the first page after the current block, anything else to
        /// the last page before it: with a block of 6 to 10, forward gives 11 and back gives 5. A
        /// target outside 1 to TotalPages leaves CurrentPage unchanged.
        /// </summary>
        private void ChangePageRange(int direction)
        {
            int newPage = direction > 0 ? CurrentPageRangeEnd + 1 : CurrentPageRangeStart - 1;
            if (newPage >= 1 && newPage <= TotalPages)
            {
                this.CurrentPage = newPage;
            }
        }

        /// <summary>
        /// The event argument is ignored; the new size is read from ItemSource.PageSize, which the
        /// combo has written through its Path binding.
        /// </summary>
        private void OnPageSizeChanged(object obj)
        {
            StateHasChanged();
            if (ItemSource.PageSize == "ALL")
            {
                // The text "ALL" cannot be parsed as a number, so it is reported as 10000 instead.
                this.PageSizeChanged.InvokeAsync(10000);
            }
            else
            {
                // Convert.ToInt32 returns 0 for a null string and throws FormatException for
                // non-numeric text; the listed options are all numeric.
                this.PageSizeChanged.InvokeAsync(Convert.ToInt32(ItemSource.PageSize));
            }
        }

        private void PagerUpdate()
        {
        }
    }
}
