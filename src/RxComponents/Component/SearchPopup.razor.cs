/*
 * Item-picker dialog: a modal RsWindow holding a paged, sortable Telerik grid of ItemMaster rows
 * with code, name and unit columns. A caller fills the grid with DataBinding, which keeps in-use
 * items from AppCommon.AppMD.ItemMasters whose code or name contains the search words, and then
 * calls Show. Clicking a row hands that item to SetItem and hides the window. Show and Hide act
 * through the window reference captured during rendering, so they do nothing before the first
 * render.
 */
using BlazorDownloadFile;
using Faker;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RxMES.Core.Model.MM;
using RxMES.Core.Model.System;
using System;
using System.Text.Json;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.DataSource;
using Elvavo.RxControls.Data;
using Elvavo.RxControls.Data.Entity;
using JalveTec.Common;
using JalveTec.Common.Services;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Common.AppCommon;
using JalveTec.Services;

namespace JalveTec.RxComponents.Component
{
    /// <summary>
    /// ✅검색창
    /// </summary>
    [Route("/SearchPopup")]
    public class SearchPopup : ComponentBase
    {
        #region [+] Property - 이 컴포난트에서만 사용하는 Service

        [Inject]
        private AppDataService AppDataSvc { get; set; } = null!;

        [Inject]
        private IBlazorDownloadFileService DownFileService { get; set; } = null!;

        [Inject]
        private NavigationManager NavManager { get; set; } = null!;

        [Inject]
        private CommonJSRuntime JS { get; set; } = null!;

        [Inject]
        private IKTTheme KTTheme { get; set; } = null!;

        #endregion // [+] Property - 이 컴포난트에서만 사용하는 Service

        #region [+] Property
        /// <summary>
        /// Set by the reference capture in BuildRenderTree; null until the first render, hence the
        /// null checks in Show and Hide.
        /// </summary>
        public RsWindow RsWindow1 { get; set; }

        [Parameter]
        public Action Close { get; set; }
        [CascadingParameter]
        public DialogFactory Dialogs { get; set; }

        /// <summary>
        /// 호출한 페이지에 텍스트 박스 값을 설정하는 Action
        /// </summary>
        [Parameter]
        public Action<object> SetItem { get; set; }

        List<EntityFieldDetail> GridColumns { get; set; }

        /// <summary>
        /// "ItemCode" makes DataBinding search item codes; any other value, including empty,
        /// searches item names.
        /// </summary>
        [Parameter]
        public string FieldName { get; set; } = string.Empty;

        [Parameter]
        public string SearchWord { get; set; } = string.Empty;

        /// <summary>
        /// Passed to the window so the dialog can sit above other layers.
        /// </summary>
        [Parameter]
        public int ZIndex { get; set; } = 0;

        /// <summary>
        /// Replaced with a new list on every DataBinding call.
        /// </summary>
        public List<ItemMaster> ItemsSource { get; set; } = new();

        public int GridHeight { get; set; } = 400;

        #endregion

        #region [+] Layout
        /// <summary>
        /// The grid is built inside the window's ChildContent fragment. It pages 30 rows, shows a
        /// filter row and reports row clicks to OnRowClickHandler.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RsWindow>(0);
            builder.AddComponentParameter(1, "Height", "700px");
            builder.AddComponentParameter(2, "IsModal", true);
            builder.AddComponentParameter(3, "Draggable", false);
            builder.AddComponentParameter(4, "ZIndex", ZIndex);
            builder.AddComponentParameter(5, "IsShowSaveBtn", false);
            builder.AddComponentParameter(6, "Title", "품목 선택");
            builder.AddComponentParameter(7, "Width", "");
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(9, "div");

                content.OpenComponent<TelerikGrid<ItemMaster>>(10);
                content.AddComponentParameter(11, "Data", ItemsSource);
                content.AddComponentParameter(12, "Class", "SearchGrid");
                content.AddComponentParameter(13, "Pageable", true);
                content.AddComponentParameter(14, "Height", "520px");
                content.AddComponentParameter(15, "Width", "530px");
                content.AddComponentParameter(16, "Sortable", true);
                content.AddComponentParameter(17, "Resizable", true);
                content.AddComponentParameter(18, "PageSize", 30);
                content.AddComponentParameter(19, "OnRowClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, OnRowClickHandler));
                content.AddComponentParameter(20, "FilterMode", GridFilterMode.FilterRow);
                content.AddComponentParameter(21, "GridColumns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<GridColumn>(22);
                    columns.AddComponentParameter(23, "Field", "ItemCode");
                    columns.AddComponentParameter(24, "Title", "제품코드");
                    columns.AddComponentParameter(25, "Width", "200px");
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(27);
                    columns.AddComponentParameter(28, "Field", "ItemName");
                    columns.AddComponentParameter(29, "Title", "제품명");
                    columns.AddComponentParameter(30, "Width", "200px");
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(32);
                    columns.AddComponentParameter(33, "Field", "ItemUnit");
                    columns.AddComponentParameter(34, "Title", "단위");
                    columns.CloseComponent();
                }));
                content.CloseComponent();

                content.CloseElement();
            }));
            // Keeps the rendered window instance for Show and Hide.
            builder.AddComponentReferenceCapture(35, window => RsWindow1 = (RsWindow)window);
            builder.CloseComponent();

            // Underlines and bolds the hovered row of grids with the SearchGrid class.
            builder.AddMarkupContent(37, "<style>\r\n    .SearchGrid > div > .k-grid-container > .k-grid-content > div > div > table > tbody > tr:hover {\r\n        text-decoration: underline;\r\n        font-weight: bold;\r\n    }\r\n\r\n</style>");
        }
        #endregion

        #region [+] Event handler
        protected override async Task OnInitializedAsync()
        {
            await Task.Delay(0);
        }

        #endregion

        #region [+] Function

        public void Show()
        {
            RsWindow1?.Show();
        }
        public void Hide()
        {

            RsWindow1?.Hide();

        }

        /// <summary>
        /// Filters active items, treating a null IsUse as not in use, with a case-sensitive
        /// substring match. For words "AB" on ItemCode, "XAB1" matches and "xab1" does not; empty
        /// words match every active item.
        /// </summary>
        public async Task DataBinding(string words = "",string fieldName = "")
        {
            await Task.Delay(0);

            // Each call searches again with its words and fieldName.
            SearchWord = words;
            // Empties the list the grid currently holds before the filtered list replaces it.
            ItemsSource.Clear();
            FieldName = fieldName;

            if (fieldName == "ItemCode")
                ItemsSource = AppCommon.AppMD.ItemMasters.Where((ItemMaster x) => x.IsUse.GetValueOrDefault()).Where((ItemMaster x) => x.ItemCode.Contains(SearchWord)).ToList();
            else
                ItemsSource = AppCommon.AppMD.ItemMasters.Where((ItemMaster x) => x.IsUse.GetValueOrDefault()).Where((ItemMaster x) => x.ItemName.Contains(SearchWord)).ToList();

            StateHasChanged();
        }

        /// <summary>
        /// A row that is not an ItemMaster reaches SetItem as null through the as cast; the window
        /// hides either way.
        /// </summary>
        private async void OnRowClickHandler(GridRowClickEventArgs args)
        {
            await Task.Delay(0);

            ItemMaster model = args.Item as ItemMaster;

          

            SetItem?.Invoke(model);

            Hide();
        }

        private async Task KeyHandlerTb(KeyboardEventArgs e)
        {


            #region 키 입력 처리
            // Compares KeyboardEvent.code, so only the main Enter key matches; the keypad key
            // reports "NumpadEnter".
            if (e.Code.Equals("Enter"))
            {
                // Searches again with the current word and field.
                await DataBinding(SearchWord, FieldName);
            }
            #endregion
        }

        /// <summary>
        /// 팝업을 닫습니다.
        /// </summary>
        private void CloseSearchPopup()
        {
            // Hides the window without calling SetItem, so the caller gets no item.
            Hide();
        }

        #endregion
    }
}
