/*
 * Shows a customer search popup with a search box, a two-column grid and a cancel strip. It hands
 * the clicked Customer back to the host through SetItem. Pressing Enter in the box calls
 * DataBinding, which stores the word, loads the customer list through Dac and re-renders. Clicking
 * a row passes the row's Customer to SetItem and clears the word. The cancel strip clears the
 * word, re-renders and calls Close. Nothing is loaded at initialization, so the grid is empty
 * until the first Enter or until a host calls DataBinding.
 */
using BlazorDownloadFile;
using RxMES.Core.Model.BS;
using RxMES.Core.V2;
using Telerik.Blazor.Components;
using Telerik.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using JalveTec.Common.AppCommon;
using JalveTec.Common.Services;
using JalveTec.Services;
using Elvavo.RxControls.Data.Entity;
using Elvavo.RxEntityFramework.DbDac;
using Elvavo.RxEntityFramework;
using RxMES.Core.Model.System;
using JalveTec.RxComponents._keenthemes;

namespace JalveTec.RxComponents.Component
{

    [Route("/CustomerSearch")]
    public class CustomerSearch : ComponentBase
    {
        /// <summary>
        /// Created per instance and used only by DataBinding.
        /// </summary>
        private BaseDac Dac = AppCommon.CreateDac();
        
        public int GridHeight { get; set; } = 400;
        
        [Parameter]
        public string SearchWord { get; set; } = string.Empty;
        /// <summary>
        /// Null until DataBinding runs.
        /// </summary>
        public List<Customer> ItemsSource { get; set; }
        
        private List<RxMES.Core.Model.System.EntityFieldDetail> GridColumns { get; set; }

        /// <summary>
        /// Called in CloseWindow without a null check, so the host must supply it.
        /// </summary>
        [Parameter]
        public System.Action Close { get; set; }

        [CascadingParameter]
        public DialogFactory Dialogs { get; set; }
        
        /// <summary>
        /// Receives the clicked row as object; a row that is not a Customer arrives as null.
        /// </summary>
        [Parameter]
        public System.Action<object> SetItem { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "d-flex justify-content-center align-items-center mb-3 mx-3");
            builder.AddMarkupContent(3, "<span class=\"w-f-11-5 px-3\">검색어</span> ");
            builder.OpenElement(4, "span");
            // Both keypress and keydown go to KeyHandlerTb, which ignores every key but Enter.
            builder.AddAttribute(5, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyHandlerTb));
            builder.AddAttribute(6, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyHandlerTb));
            builder.OpenComponent<TelerikTextBox>(7);
            builder.AddComponentParameter(8, "Width", "280px");
            builder.AddComponentParameter(9, "Value", SearchWord);
            // ValueChanged writes the typed text back into SearchWord. ValueExpression gives the
            // Telerik box the bound property for its two-way binding.
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SearchWord = value));
            builder.AddComponentParameter(11, "ValueExpression", (Expression<Func<string>>)(() => SearchWord));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<TelerikGrid<Customer>>(13);
            builder.AddComponentParameter(14, "Data", ItemsSource);
            builder.AddComponentParameter(15, "Class", "SearchGrid");
            builder.AddComponentParameter(16, "Pageable", false);
            builder.AddComponentParameter(17, "Height", "500px");
            builder.AddComponentParameter(18, "Width", "450px");
            builder.AddComponentParameter(19, "Sortable", true);
            builder.AddComponentParameter(20, "Resizable", true);
            builder.AddComponentParameter(21, "OnRowClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, OnRowClickHandler));
            builder.AddComponentParameter(22, "FilterMode", GridFilterMode.FilterRow);
            // Each Field name must match a Customer property for the grid to show and sort that
            // column.
            builder.AddComponentParameter(23, "GridColumns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<GridColumn>(24);
                columns.AddComponentParameter(25, "Field", "CustCode");
                columns.AddComponentParameter(26, "Title", "업체코드");
                columns.CloseComponent();
                columns.OpenComponent<GridColumn>(28);
                columns.AddComponentParameter(29, "Field", "CustCodeName");
                columns.AddComponentParameter(30, "Title", "업체명");
                columns.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "d-flex flex-row justify-content-end py-3 me-1");
            // The handler sits on the whole strip, so a click anywhere in it closes the popup, not
            // only on the button.
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseWindow));
            builder.AddMarkupContent(35, "<div class=\"btn w-base-button2 w-btn-gray w-s mx-2\">\r\n                    취소\r\n                </div>");
            builder.CloseElement();
            builder.CloseElement();
            // Underlines and bolds grid rows on hover, scoped to the SearchGrid class set above.
            builder.AddMarkupContent(37, "<style>\r\n.SearchGrid >div >.k-grid-container> .k-grid-content >div>div>table>tbody>tr:hover{\r\n    text-decoration: underline;\r\n    font-weight: bold;\r\n}\r\n\r\n</style>");
        }
      
        protected override async Task OnInitializedAsync()
        {
            await Task.Delay(0);
        }
        
        /// <summary>
        /// Called from the key handler without being awaited, so StateHasChanged is needed to show
        /// the rows once the load finishes.
        /// </summary>
        public async void DataBinding(string words = "")
        {
            await Task.Delay(0);
            SearchWord = words;
            // Loads the customer table into ItemsSource, replacing any earlier result.
            ItemsSource = await MesCoreDB.DB_BS_Customer.SelectListAsync(Dac, 0);

            StateHasChanged();

        }
        
        private async void OnRowClickHandler(GridRowClickEventArgs args)
        {
            await Task.Delay(0);
            Customer model = args.Item as Customer;
            // A row that is not a Customer is passed on as null.
            SetItem?.Invoke(model);
            // Cleared without a re-render; the box shows the change at the next render.
            SearchWord = "";
        }
        private void Save()
        {
            CloseWindow();
        }
        private void KeyHandlerTb(Microsoft.AspNetCore.Components.Web.KeyboardEventArgs e)
        {
            // KeyboardEvent.code is compared, so the numpad Enter key, which reports NumpadEnter,
            // does not trigger a search.
            if (e.Code.Equals("Enter"))
            {
                DataBinding(SearchWord);
            }
        }
        [Inject] private AppDataService AppDataSvc { get; set; } = null!;
        
        [Inject] private IBlazorDownloadFileService DownFileService { get; set; } = null!;


        [Inject]
        private NavigationManager NavManager { get; set; } = null!;


        [Inject]
        private CommonJSRuntime JS { get; set; } = null!;

        [Inject]
        private IKTTheme KTTheme { get; set; } = null!;
        /// <summary>
        /// Clears the word and re-renders before calling Close, so the host receives an already
        /// reset popup.
        /// </summary>
        private void CloseWindow()
        {
            SearchWord = "";
            StateHasChanged();
            Close();
        }
    }
}
