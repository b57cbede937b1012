/*
 * Shows a modal item picker: an RsWindow holds a search box and an RxDataGrid listing item
 * masters, filtered by search words and item types. Callers set PopupType, and optionally the
 * filter, then call ShowDialog. ShowDialog shows the window, sets Result to Wating and polls on a
 * background task until Apply, Cancel, Clear or closing the window changes Result, or the timeout
 * passes; it then hands Result and the selection to the callback and hides the window. Showing the
 * window runs OnShow, which runs Init, then DataBind, then a script init that gets the input ID,
 * the grid ID and a .NET reference.
 */
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.JSInterop;
using RxMES.Core.Model.MM;
using RxMES.Core.Model.System;
using Telerik.DataSource;
using JalveTec.Common;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents.Component;
using JalveTec.Common.AppCommon;
using JalveTec.Services;

namespace JalveTec.RxComponents
{
    public class RxDataGridPopup : ComponentBase
    {
        /// <summary>
        /// 팝업 화면 구성
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The window's save, third and cancel buttons map to Apply, Clear and Cancel. These
            // only set Result and the selection, so the window is hidden by ShowDialog's worker
            // once Result leaves Wating, or by the window itself.
            __builder.OpenComponent<Component.RsWindow>(0);
            __builder.AddComponentParameter(1, "OnShow", EventCallback.Factory.Create(this, OnShow));
            __builder.AddComponentParameter(2, "OnHide", EventCallback.Factory.Create(this, OnHide));
            __builder.AddComponentParameter(3, "Title", "");
            __builder.AddComponentParameter(4, "Width", "600px");
            __builder.AddComponentParameter(5, "Height", "800px");
            __builder.AddComponentParameter(6, "OnSaveTitle", "선택");
            __builder.AddComponentParameter(7, "IsShowThirdBtn", true);
            __builder.AddComponentParameter(8, "OnThirdTitle", "적용취소");
            __builder.AddComponentParameter(9, "OnCancelTitle", "닫기");
            __builder.AddComponentParameter(10, "OnThirdBtn", EventCallback.Factory.Create(this, OnClear));
            __builder.AddComponentParameter(11, "OnSave", EventCallback.Factory.Create(this, OnSave));
            __builder.AddComponentParameter(12, "OnCancel", EventCallback.Factory.Create(this, OnCancel));
            __builder.AddComponentParameter(13, "ChildContent", (RenderFragment)(__content =>
            {
                __content.OpenElement(14, "div");
                __content.AddAttribute(15, "class", "card card-flush");

                /// 검색어 입력
                __content.OpenElement(16, "div");
                __content.AddAttribute(17, "class", "card-body pt-5");
                __content.OpenElement(18, "div");
                __content.AddAttribute(19, "class", "min-w-500px max-w-500px d-flex align-items-center");
                __content.AddMarkupContent(20, "<span class=\"svg-icon svg-icon-1 position-absolute ms-4\"><svg width=\"20\" height=\"20\" viewBox=\"0 0 20 20\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><rect opacity=\"0.5\" x=\"17.0365\" y=\"15.1223\" width=\"8.15546\" height=\"2\" rx=\"1\" transform=\"rotate(45 17.0365 15.1223)\" fill=\"currentColor\"></rect><path d=\"M11 19C6.55556 19 3 15.4444 3 11C3 6.55556 6.55556 3 11 3C15.4444 3 19 6.55556 19 11C19 15.4444 15.4444 19 11 19ZM11 5C7.53333 5 5 7.53333 5 11C5 14.4667 7.53333 17 11 17C14.4667 17 17 14.4667 17 11C17 7.53333 14.4667 5 11 5Z\" fill=\"currentColor\"></path></svg></span>");
                __content.OpenElement(21, "input");
                __content.AddAttribute(22, "type", "text");
                __content.AddAttribute(23, "id", InputID);
                __content.AddAttribute(24, "data-kt-ecommerce-edit-order-filter", "search");
                // Each keystroke starts DataBind with the raw typed text and does not await it.
                // DataBind skips the work when the text equals the last bound filter, so repeated
                // events with the same text cost nothing.
                __content.AddAttribute(25, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs arg) => { _ = DataBind(arg.Value?.ToString(), FilterItemTypes); }));
                __content.AddAttribute(26, "class", "form-control form-control-basic w-100 ps-14 w-fs-12 h-34px pt-2");
                __content.AddAttribute(27, "placeholder", "Search Data");
                __content.AddAttribute(28, "value", BindConverter.FormatValue(FilterString));
                // The binder writes FilterString only when the field commits its change. While the
                // user is typing, FilterString still holds the earlier text even though the grid
                // already shows the typed filter.
                __content.AddAttribute(29, "onchange", EventCallback.Factory.CreateBinder(this, __value => FilterString = __value, FilterString));
                __content.SetUpdatesAttributeName("value");
                __content.CloseElement();
                __content.CloseElement();
                __content.CloseElement();

                /// 목록
                __content.OpenElement(31, "div");
                __content.AddAttribute(32, "class", "card-body pt-1");
                __content.OpenComponent<RxDataGrid>(33);
                // Columns and Items are read on every render, so calling StateHasChanged after
                // Init or DataBind swaps the grid's contents. Items stays null until the first
                // DataBind that matches items.
                __content.AddComponentParameter(34, "ColumnsSource", ItemSource.Columns);
                __content.AddComponentParameter(35, "ItemsSource", ItemSource.Items);
                __content.AddComponentParameter(36, "RowHeight", 30);
                __content.AddComponentParameter(37, "Width", "500px");
                __content.AddComponentParameter(38, "Height", "570px");
                __content.AddComponentParameter(39, "PageSize", 100);
                __content.AddComponentParameter(40, "UseKeyCurosr", true);
                // A double click on a cell confirms whatever row the grid has selected, the same
                // as the window's select button.
                __content.AddComponentParameter(41, "CellDblClicked", EventCallback.Factory.Create<CellEventArgs>(this, GridCellCoubleClicked));
                __content.AddComponentParameter(42, "SelectionMode", RxGridSelectionMode.SingleRow);
                // CodeGrid is set only once this render has run. Apply and OnShow dereference it
                // without a null check.
                __content.AddComponentReferenceCapture(43, __value => CodeGrid = (RxDataGrid)__value);
                __content.CloseComponent();
                __content.CloseElement();

                /// 숨김 버튼
                __content.OpenElement(45, "div");
                // The d-none class hides this footer, yet its buttons are wired to the same Apply,
                // Clear and Cancel handlers as the window's buttons.
                __content.AddAttribute(46, "class", "card-footer d-none");

                __content.OpenElement(47, "button");
                __content.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Apply));
                __content.AddContent(49, "승인");
                __content.CloseElement();

                __content.OpenElement(51, "button");
                __content.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Clear));
                __content.AddContent(53, "클리어");
                __content.CloseElement();

                __content.OpenElement(55, "button");
                __content.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                __content.AddContent(57, "취소");
                __content.CloseElement();

                __content.CloseElement();
                __content.CloseElement();
            }));
            // _ContenModal is null until the first render captures it. ShowModal guards against
            // that with ?., but ShowDialog and Hide call it directly.
            __builder.AddComponentReferenceCapture(58, __value => _ContenModal = (Component.RsWindow)__value);
            __builder.CloseComponent();
        }

        private RxDataGrid CodeGrid { get; set; }

        /// <summary>
        /// 어떤 정보를 돌려 줘야 하는지 유형 구분
        /// </summary>

        private RxGridPopupType PopupType { get; set; }                                                 ///< 팝업 유형 정보
        /// <summary>
        /// Only Apply in single-row mode sets this, and only Cancel and Clear reset it. ShowDialog
        /// does not clear it, so a dialog that ends by closing the window or by timeout reports
        /// whatever the last Apply stored.
        /// </summary>
        private object    SelectedItem   { get; set; }                                                 ///< 사용자가 최종 선택한 단일 행
        private List<object> SelectedItems { get; set; }                                               ///< 사용자가 최종 선택한 행들

        private Component.RsWindow _ContenModal { get; set; }                                          ///< Modal 객체

        [CascadingParameter] public BaseLayout Layout { get; set; }

        /// <summary>
        /// Exposed to script under the name showmodal through the reference passed in OnShow. It
        /// shows the window without setting Result to Wating, so no ShowDialog callback follows.
        /// </summary>
        [JSInvokable("showmodal")]
        public void ShowModal()
        {
            /// modal 보이기

            _ContenModal?.Show();
        }

        /// <summary>
        /// 모달 화면이 보여질 때 호출되는 이벤트
        /// </summary>
        private async void OnShow()
        {
            await Task.Delay(0);

            // Init must run first: it loads OrgItemsSource, which DataBind filters, and it resets
            // _old_filter so that DataBind does not skip the current filter text.
            await Init();
            await DataBind(FilterString , this.FilterItemTypes);
            DotNetObjectReference<RxDataGridPopup> dotNetReference = DotNetObjectReference.Create(this);
            // Passes the search input's ID, the grid's ID and a reference to this component to the
            // script, which can then call showmodal and setSelectedItem. A new reference is
            // created on every show.
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rxgridpopup.init", InputID , CodeGrid.ID , dotNetReference);
        }
        /// <summary>
        /// 모달 화면이 숨겨질 때 호출되는 이벤트
        /// </summary>
        private void OnHide()
        {
           
                // Closing the window without any button (also while ShowDialog waits) maps an unset
                // result to Denied; a result already set by Apply, Cancel or Clear is kept.
                if (Result == RxGridPopupResult.Unknown || Result == RxGridPopupResult.Wating)
                {
                    Result = RxGridPopupResult.Denied;
                }
         

        }

        private void OnSave()
        {
            Apply();
        }

        private void OnCancel()
        {
            Cancel();
        }
        private void OnClear()
        {
            Clear();
        }


        /// <summary>
        /// Popup Type Setting
        /// </summary>
        /// <param name="type"></param>
        public void SetPopupType(RxGridPopupType type)
        {
            // Set this before the window is shown, because Init and DataBind fill columns and
            // items only when PopupType is ItemMasters.
            PopupType = type;

            StateHasChanged();
        }

        /// <summary>
        /// Filter String Setting
        /// </summary>
        /// <param name="search"></param>
        public void SetFitlerString(string search, List<string> filterItemTypes)
        {
            Console.WriteLine("search {0}" , search);
            this.FilterString = search;
            // A null or empty list keeps the type filter from earlier calls, so these types can
            // only be replaced, not cleared, through this method. Neither value reaches the grid
            // until the next DataBind.
            if(filterItemTypes != null && filterItemTypes.Count > 0)
            {
                this.FilterItemTypes = filterItemTypes;
            }
            StateHasChanged();
        }


        /// <summary>
        /// Each instance gets its own random suffix, so two popups on one page give the script
        /// different input IDs to look up.
        /// </summary>
        private string InputID { get; set; } = $"search_text_{shortid.ShortId.Generate()}";


        /// <summary>
        /// 레이아웃 정보 설정함
        /// </summary>
        private ViewModel ItemSource { get; set; } = new ViewModel();

        /// <summary>
        /// 팝업 결과
        /// </summary>
        private RxGridPopupResult Result { get; set; } = RxGridPopupResult.Unknown;

        /// <summary>
        /// 검색어
        /// </summary>
        [Parameter] public string FilterString { get; set; } = "";

        /// <summary>
        /// 품목 유형 필터
        /// </summary>
        [Parameter] public List<string> FilterItemTypes { get; set; } = new List<string>();

        /// <summary>
        /// 여러 행 선택 여부
        /// </summary>
        [Parameter] public bool IsMultiSelectMode { get; set; } = false;

        /// <summary>
        /// Holds the last filter text that DataBind handled. Only the text is compared, so a call
        /// with the same text but a different type filter changes nothing.
        /// </summary>
        private string _old_filter = null;

        [Inject] private AppDataService AppDataSvc { get; set; } = null;

        [Inject] private CommonJSRuntime JS { get; set; } = null;

        /// <summary>
        /// 팝업 초기화 작업 수행
        /// </summary>
        /// <param name="firstRender"></param>
        /// <returns></returns>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {

                await Task.Delay(0);
            }
        }

        /// <summary>
        /// 모달 화면 숨기기
        /// </summary>
        public void Hide()
        {
            _ContenModal.Hide();
        }

        /// <summary>
        /// 행 선택하고 닫기
        /// </summary>
        private void Apply()
        {
            // In single-row mode the first selected grid row is taken. With no row selected the
            // method returns before setting Result, so a waiting ShowDialog keeps waiting.
            if (IsMultiSelectMode == false)
            {
               var item =  CodeGrid.SelectedRows.FirstOrDefault();
                if (item == null) return;
                this.SelectedItem = item.Item;
  
            }
            else
            {
                // In multi-select mode every currently filtered item is returned, whether or not
                // it is checked; the check marks live on each item's IsSelectedItem, which
                // ListChecked sets. An empty or null list returns without setting Result.
                if ( ItemSource.Items == null || ItemSource.Items.Count == 0 ) return;

                this.SelectedItems = ItemSource.Items;
            }

            // Leaving Wating ends the poll loop in ShowDialog, which then runs the callback and
            // hides the window.
            Result = RxGridPopupResult.Confirmed;
        }

        /// <summary>
        /// 닫기
        /// </summary>
        private void Cancel()
        {
            // Cancel and Clear differ only in the result they report: Dismissed here, Denied in
            // Clear.
            SelectedItem  = null;
            SelectedItems = null;
            Result        = RxGridPopupResult.Dismissed;


        }
        private void Clear()
        {
            SelectedItem = null;
            SelectedItems = null;
            Result = RxGridPopupResult.Denied;
        }

        private async Task Init()
        {
            await Task.Delay(0);
            // Clearing the last filter forces the next DataBind to rebind, even when the search
            // text is the same as on the previous show.
            _old_filter = null;

            if( PopupType == RxGridPopupType.ItemMasters)
            {
                // The column list is built fresh on each show, so inserting the selection column
                // below does not add one more column every time the popup opens.
                ItemSource.ItemMasterColumns = new List<EntityFieldDetail>()
                {
                    new EntityFieldDetail()
                    {
                        ColumnName = "품번",
                        FieldName  = "ItemCode" ,
                        Gc_Type    = "Text",
                        Gc_Align   = "Left",
                        Gc_Width   = 100
                    },
                    new EntityFieldDetail()
                    {
                        ColumnName = "품명",
                        FieldName  = "ItemName" ,
                        Gc_Type    = "Text",
                        Gc_Align   = "Left",
                        Gc_MinWidth   = 370
                    },
                };

                // Columns and ItemMasterColumns now refer to the same list, so the insertion below
                // appears in both. The final column order is: selection, ItemCode, ItemName.
                ItemSource.Columns = ItemSource.ItemMasterColumns;

                if (IsMultiSelectMode)
                {
                    // The checkbox column is used in multi-select mode; single-row mode gets a
                    // select button per row instead.
                    ItemSource.Columns?.Insert(0 , new EntityFieldDetail()
                    {
                        ColumnName = "선택",
                        FieldName = "IsSelectedItem",
                        FieldIndex = 1,
                        Gc_Width = 50,
                        Gc_Type = "Text",
                        Gc_Align = "Center",
                        Template = TemplateCheckBox()
                    });
                }
                else
                {
                    ItemSource.Columns?.Insert(0, new EntityFieldDetail()
                    {
                        ColumnName = "선택",
                        FieldName = "IsSelectedItem",
                        FieldIndex = 1,
                        Gc_Width = 50,
                        Gc_Type = "Text",
                        Gc_Align = "Center",
                        Template = TemplateSelectBtn()
                    }) ;

                }


                // OrgItemsSource holds the whole unfiltered list. DataBind filters it into Items
                // and never changes it.
                var items = AppCommon.AppMD.ItemMasters.Cast<object>().ToList();

                ItemSource.OrgItemsSource = items;
                await InvokeAsync(StateHasChanged);
            }
            
        }

        private async Task DataBind(string? filter , List<string>? typeFilter = null)
        {
            try
            {
                // When the filter is null right after Init, it equals the reset _old_filter, so
                // nothing is bound.
                if (_old_filter != filter)
                {
                    // Splitting on single spaces can give empty words. For example, "ab  cd" gives
                    // "ab", "", "cd", and an empty string is contained in every name, so it
                    // matches everything. An empty filter gives one empty word, which makes every
                    // item pass.
                    string[] words = filter?.Trim().Split(' ');


                    Console.WriteLine("filter_items type {0}", this.PopupType);

                    if (PopupType == RxGridPopupType.ItemMasters)
                    {
                        var items = ItemSource.OrgItemsSource.Cast<ItemMaster>().ToList();
                        if(typeFilter != null && typeFilter.Count > 0)
                        {
                            // The type filter runs before the text filter, so only items whose
                            // ItemType is in the list are searched.
                            items = items.Where(x => typeFilter.Contains(x.ItemType)).ToList();
                        }

                        // An item passes when its ItemName contains every word, or its ItemCode
                        // contains every word, ignoring case. For example, the words "ab" and "cd"
                        // match a name "Abcd", but not a name holding only "ab" with a code
                        // holding only "cd".
                        var filter_items = items.Where(x => words.All(y => x.ItemName.Contains(y, StringComparison.InvariantCultureIgnoreCase)) ||
                                                        words.All(y => x.ItemCode.Contains(y, StringComparison.InvariantCultureIgnoreCase)))
                                                            .Cast<object>()
                                                            .ToList();

                        ItemSource.Items = filter_items;

                        await InvokeAsync(StateHasChanged);

                        Console.WriteLine("filter_items {0}" , this.ItemSource.OrgItemsSource.Count);

                    }
                }
            }
            catch(Exception e)
            {
                // Any exception, such as one from a null ItemName, is only written to the console,
                // and Items keeps its previous list.
                Console.WriteLine("{1} / {0}" , e.Message , filter);
            }
            finally
            {
                // The filter is recorded even when binding failed, so the same text is not retried
                // until it changes or Init resets it.
                _old_filter = filter;
            }
        }

        /// <summary>
        /// 모달 화면 보여주기 - 이 때 args는 화면별로 필요한 파라미터를 전달함
        /// </summary>
        /// <param name="args"></param>
        public async void ShowDialog(string[] args , int waitSec = 120 , Action<RxGridPopupState> callback = null)
        {
            try
            {
                // This throws before the first render has captured the window; the catch below
                // turns that into a toast.
                _ContenModal.Show();

                await Task.Delay(0);
                // Set after Show; the window raises no OnHide of an earlier hide once it is shown
                // again, so only closing this window ends the wait as Denied.
                Result = RxGridPopupResult.Wating;

                // The wait runs on a thread-pool task that is not awaited, so ShowDialog returns
                // to its caller right after the window opens.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        DateTime start = DateTime.Now;

                        // The loop checks every 10 ms whether a handler has moved Result off
                        // Wating.
                        while (Result == RxGridPopupResult.Wating)
                        {
                            await Task.Yield();
                            await Task.Delay(10);

                            // With the default of 120, the loop stops just over 120 seconds after
                            // start, and the callback then receives Result still set to Wating.
                            if ((DateTime.Now - start).TotalSeconds > waitSec)
                                break;
                        }

                        // The callback runs through the component's dispatcher, so it can touch
                        // component state and UI.
                        await InvokeAsync(() =>
                        {
                            Console.WriteLine("callback {0}" , ((ItemMaster)SelectedItem)?.ItemName);

                            // The callback gets the result and selection as they stand when the
                            // loop ends.
                            callback?.Invoke(new RxGridPopupState()
                            {
                                Result = this.Result,
                                Item = SelectedItem,
                                Items = SelectedItems
                            });

                        });


                    }
                    catch (Exception e)
                    {
                        // A failure in the wait or in the callback is shown as an error toast; the
                        // window is still hidden in the finally block.
                        Layout.ShowToast2("RxDataGridPopup.Exception in worker", e.Message, RsToastType.Error);
                    }
                    finally
                    {
                        // The window is hidden however the wait ended: by a result, by timeout or
                        // by an exception.
                        await InvokeAsync(() =>
                        {
                            /// description:: _ContenModal는  RsWindow의 instance
                            _ContenModal.Hide();
                        });
                    }
                });
            }
            catch (Exception e)
            {
                /// 이건 ShowDialog 함수 수행 중의 오류 래핑임
                Layout.ShowToast2("RxDataGridPopup.Exception", e.Message, RsToastType.Error);
            }
        }

        private void GridCellCoubleClicked()
        {
            Apply();
        }

        [JSInvokable("setSelectedItem")]
        public async void SetSelectedItem()
        {
            await Task.Delay(0);
            Apply();
        }

        /// <summary>
        /// CheckBox Event
        /// </summary>
        private async Task ListChecked(ItemMaster item, RsCheckBoxArgs e)
        {
            await Task.Delay(0);
            item.IsSelectedItem = e.IsChecked;
        }

        /// <summary>
        /// CheckBox Template
        /// </summary>
        public RenderFragment<object> TemplateCheckBox() => context => __builder =>
        {
            // The grid passes each row as an object; the row is cast to ItemMaster so its
            // IsSelectedItem can be read and written.
            var item = context as ItemMaster;

            __builder.OpenComponent<Component.RsCheckBox>(0);
            __builder.AddComponentParameter(1, "ItemSource", item);
            __builder.AddComponentParameter(2, "ContainerClass", "justify-content-end");
            __builder.AddComponentParameter(3, "Path", "IsChecked");
            __builder.AddComponentParameter(4, "Value", item.IsSelectedItem);
            // Checking a box only updates that item's IsSelectedItem. Apply in multi-select mode
            // returns the whole filtered list regardless.
            __builder.AddComponentParameter(5, "OnChagned", EventCallback.Factory.Create<RsCheckBoxArgs>(this, (e) => ListChecked(item, e)));
            __builder.CloseComponent();
        };

        /// <summary>
        /// 선택 버튼 Template
        /// </summary>
        public RenderFragment<object> TemplateSelectBtn() => context => __builder =>
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "d-flex justify-content-center gap-3");
            __builder.OpenComponent<Component.RsButton>(2);
            // The row's context is not passed to the handler: Apply uses whatever row the grid
            // currently has selected, not the row whose button was clicked.
            __builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create(this, Apply));
            __builder.AddComponentParameter(4, "Class", "btn btn-sm btn-light-primary p-0 rounded-1 pt-1 mb-1 h-25px w-55px");
            __builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(__button =>
            {
                __button.AddContent(6, "선택");
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
        };

        /// <summary>
        /// Holds the grid's data: the full source list, the filtered list shown in the grid, and
        /// the column definitions.
        /// </summary>
        public class ViewModel
        {
            public List<ItemMaster>        ItemMasters { get; set; }

            public List<object> OrgItemsSource { get;set; }

            public List<object>? Items { get; set; }



            /// <summary>
            /// Init replaces this default list on every show of the ItemMasters type.
            /// </summary>
            public List<EntityFieldDetail> ItemMasterColumns { get; set; } = new List<EntityFieldDetail>()
        {
            new EntityFieldDetail()
            {
                ColumnName = "품번",
                FieldName  = "ItemCode" ,
                Gc_Type    = "Text",
                Gc_Align   = "Left",
                Gc_Width   = 100
            },
            new EntityFieldDetail()
            {
                ColumnName = "품명",
                FieldName  = "ItemName" ,
                Gc_Type    = "Text",
                Gc_Align   = "Left",
                Gc_MinWidth   = 370
            },
        };

            public List<EntityFieldDetail> Columns { get; set; } = new List<EntityFieldDetail>();
        }
    }
}
