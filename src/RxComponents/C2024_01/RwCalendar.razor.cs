/*
 * Hosts a FullCalendar instance inside a render tree and links it to .NET in both directions
 * through the fullCalendarInterop JS functions. After the first render it creates a
 * DotNetObjectReference and has JS build an empty calendar in the div whose id is UniqueID. The
 * host then loads events and dropdown items through DataBind. JS calls the [JSInvokable] methods
 * back, and they pass clicks, date changes, month changes and selections to the host's
 * EventCallback parameters. The date that OnDateSelected stores is written onto a dropdown item
 * when that item is clicked, and on dispose the JS control is removed by the same id.
 */
using System.Text.Json;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using JalveTec.RxComponents.C2024._01;



namespace JalveTec.RxComponents.C2024_01
{
    public class RwCalendar : BaseComponent
    {
        #region ========== ParameterComponent ==========
        [Parameter]
        public EventCallback<string> OnSearchDateChanged { get; set; }
        [Parameter]
        public EventCallback<CalendarEvent> OnDateChanged { get; set; }
        [Parameter]
        public EventCallback<string> OnDateClicked { get; set; }
        [Parameter]
        public EventCallback<string> OnEventClicked { get; set; }
        [Parameter]
        public EventCallback<CalendarEvent> OnEventUpdated { get; set; }
        [Parameter]
        public EventCallback<DropdownMenu> OnDropMenuClicked { get; set; }

        /// <summary>
        /// Goes to JS only once, in the first-render initialize call; DataBind later sets it to
        /// true, but that change is not sent again.
        /// </summary>
        [Parameter]
        public bool IsShowDropDownMenu { get; set; } = false;

        /// <summary>
        /// Inserted into the inline style as given, so it must carry its unit: "900px" becomes
        /// "max-width:900px; margin:auto;", which overrides the 1200px in the style block.
        /// </summary>
        [Parameter]
        public string CalendarMaxWidth { get; set; } = "1200px";
        #endregion

        #region ========== 이벤트 선언 ==========
        [Inject]
        JalveTec.Services.AppDataService AppDataSvc { set; get; } = null!; // 라이브러리에서는 AppDataService 못 찾음. 
        [Inject]
        BlazorDownloadFile.IBlazorDownloadFileService DownFileService { set; get; } = null!;
        [Inject]
        NavigationManager NavManager { set; get; } = null!;
        [Inject]
        JalveTec.Common.Services.CommonJSRuntime JS { set; get; } = null!;
        [Inject]
        JalveTec.RxComponents._keenthemes.IKTTheme KTTheme { set; get; } = null!;


        /// <summary>
        /// Created once on first render; JS uses it to call the [JSInvokable] methods on this
        /// instance.
        /// </summary>
        private DotNetObjectReference<RwCalendar> _dotNetReference;
        private string NewEventTitle = "";
        private string NewEventStart = "";
        private string NewEventEnd = "";
        private string SelectedDate { get; set; } = "";
        /// <summary>
        /// Added to the dropdown's class list; it is "d-none" until DataBind receives at least one
        /// menu item, and then it becomes empty.
        /// </summary>
        private string IsShowDropDown = "d-none";
        private List<CalendarEvent> _ItemsSource { set; get; } = new List<CalendarEvent>();

        public List<DropdownMenu> DropdownMenus { get; set; } = new List<DropdownMenu>();/// <summary> Dropdown Menus </summary>
        bool IsOptionClicked { set; get; } = false; /// 옵션이 Click되었는지 여부 

        /// <summary>
        /// A unique id for each instance, so that several calendars on one page each target their
        /// own div; every interop call passes it.
        /// </summary>
        private string UniqueID = $"rw-calendar-{shortid.ShortId.Generate()}";

        #endregion
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<script src='_content/JalveTec.RxComponents/lib/fullcalendar/6.1.15/index.global.min.js' defer></script>\r\n\r\n");
            __builder.AddMarkupContent(1, "<style>\r\n\r\n    .calendar-container {\r\n        max-width: 1200px;\r\n        margin: auto;\r\n    }\r\n\r\n    /* ✅ 날짜 칸(셀)의 기본 높이 조절 */\r\n    .fc-daygrid-day {\r\n        height: 110px !important; /* 기본 50px로 설정 (조절 가능) */\r\n    }\r\n\r\n    /* ✅ 선택된 날짜 강조 */\r\n    .selected-date {\r\n        background-color: yellow !important;\r\n    }\r\n    /* FullCalendar 상단 요일(Header) 높이 조절 */\r\n    .fc-col-header-cell {\r\n        height: 10px !important; /* 원하는 높이(px)로 변경 */\r\n        line-height: 10px !important; /* 텍스트 중앙 정렬 */\r\n    }\r\n\r\n    .fc-day-number.fc-sat.fc-past {\r\n        color: #6FA3FF !important;\r\n    }\r\n\r\n    .fc-day-number.fc-sun.fc-past {\r\n        color: #FF6F61 !important;\r\n    }\r\n\r\n    /* 일요일 날짜: 빨간색 */\r\n    .fc-day-sun a {\r\n        color: #FF6F61 !important;\r\n    }\r\n\r\n    /* 토요일 날짜: 파란색 */\r\n    .fc-day-sat a {\r\n        color: #6FA3FF !important;\r\n    }\r\n    /* 일자 영역 글자 왼쪽 정렬 */\r\n    .fc-day-number {\r\n        text-align: left !important;\r\n        padding-left: 10px; /* 왼쪽 여백을 추가하여 더 여유있게 배치 */\r\n    }\r\n\r\n    .fc-event{\r\n        border: none !important;\r\n    }\r\n\r\n\r\n\r\n</style>\r\n\r\n");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "calendar-container");
            __builder.AddAttribute(4, "style", "max-width:" + CalendarMaxWidth + "; margin:auto;");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "id", UniqueID);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(7, "\r\n\r\n\r\n");
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "id", "dropdownMenu");
            __builder.AddAttribute(10, "class", "dropdown-menu " + IsShowDropDown);
            __builder.AddAttribute(11, "style", "display:none; position:absolute; background:white; border:1px solid #ccc; padding:10px; z-index:1000;");
            // Items are sorted by OrderBy on each render. Each loop pass has its own menu
            // variable, so each button's lambda passes its own item.
            foreach (var menu in DropdownMenus.OrderBy(x => x.OrderBy).ToList())
            {
                __builder.OpenElement(12, "button");
                __builder.AddAttribute(13, "Class", "btn btn-active-secondary btn-min h-30px p-0 d-flex align-items-center gap-3 px-2");
                __builder.AddAttribute(14, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => { DropdownMenuClicked(menu); }));
                __builder.OpenElement(15, "div");
                __builder.AddAttribute(16, "class", "d-flex gap-3 align-items-center");
                __builder.AddContent(17, menu.MenuName);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
       

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (firstRender)
            {
                // JS needs this reference before initialize, because the callbacks go through it.
                _dotNetReference = DotNetObjectReference.Create(this);

                // The calendar starts empty; its events arrive later through DataBind.
                var initialEvents = new List<CalendarEvent>();

                // A fixed 200 ms wait for the deferred script; if fullCalendarInterop is still
                // undefined after it, the interop call throws.
                await Task.Delay(200);// JS 가 Ready 되었나 기다리기
                await JS.InvokeVoidAsync("fullCalendarInterop.initialize", UniqueID, initialEvents, _dotNetReference, IsShowDropDownMenu);
            }
        }


        /// <summary>
        /// JS calls these methods by their method names, which are the default [JSInvokable]
        /// identifiers, so renaming one, misspellings included, breaks the JS call.
        /// </summary>
        [JSInvokable]
        public async Task OnDateClick(string dateStr)
        {

            Console.WriteLine($"Blazor에서 클릭된 날짜: {dateStr}");
            await Task.CompletedTask;
            if (OnDateClicked.HasDelegate)
            {
                await OnDateClicked.InvokeAsync(dateStr);
            }

        }
        /// <summary>
        /// Only Id, Start and End are filled; the other CalendarEvent fields keep their defaults,
        /// and no object is built when the host has no handler.
        /// </summary>
        [JSInvokable]
        public async Task OnDataChagned(string id, string start_date, string end_date)
        {
            try
            {
                await Task.Delay(0);
                if (OnDateChanged.HasDelegate)
                {
                    CalendarEvent changedEvent = new() { Start = start_date, End = end_date, Id = id, };
                    await OnDateChanged.InvokeAsync(changedEvent);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Events are sent to JS first, then the menus are replaced, but only when the list is
        /// non-null and non-empty, so null or an empty list keeps the previous menus.
        /// StateHasChanged re-renders the dropdown buttons. Exceptions are written to stderr and
        /// not rethrown, so the caller never sees a failure.
        /// </summary>
        public async Task DataBind(List<CalendarEvent> items, List<DropdownMenu>? dropdowns = null)
        {
            try
            {
                await Task.Delay(0);
                 await JS.InvokeVoidAsync("fullCalendarInterop.rebindEvents", UniqueID, items);

                if (dropdowns != null && dropdowns.Count > 0)
                {
                    DropdownMenus = dropdowns;
                    IsShowDropDown = "";
                    IsShowDropDownMenu = true;
                }
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"RwCalendar DataBind 중 오류: {ex.Message}");
            }
        }

        #region ========== Month Changed 조회 ==========
        [JSInvokable]
        public async Task OnSearchDateChanaged(string dateStr)
        {
            if (OnSearchDateChanged.HasDelegate)
            {
                string filterDate = "";
                DateTime strDate;
                var isValidDate = DateTime.TryParse(dateStr, out strDate);
                if (isValidDate == false)
                {
                    // On unparseable input the host receives null, not an empty string.
                    filterDate = null;
                }
                else
                {
                    if (strDate.Day == 1)
                    {
                        filterDate = strDate.ToString("yyyy-MM-dd");
                    }
                    else
                        filterDate = strDate.AddMonths(1).ToString("yyyy-MM-dd");
                }

                await OnSearchDateChanged.InvokeAsync(filterDate);
            }


        }
        #endregion
        /// <summary>
        /// Sends a single event to the calendar with this instance's id.
        /// </summary>
        private async Task AddEvent(CalendarEvent newEvent)
        {
            await JS.InvokeVoidAsync("fullCalendarInterop.addEvent", UniqueID, newEvent);
        }
        [JSInvokable]
        public async Task OnEventClick(string eventID)
        {
            try
            {
                if (OnEventClicked.HasDelegate)
                {
                    await OnEventClicked.InvokeAsync(eventID);
                }
            }
            catch (Exception)
            {
                throw;
            }

        }

        [JSInvokable]
        public async Task OnEventUpdate(CalendarEvent selEvent)
        {
            try
            {
                // There is no HasDelegate check here; InvokeAsync on an EventCallback with no
                // delegate does nothing.
                await OnEventUpdated.InvokeAsync(selEvent);
            }
            catch (Exception)
            {
                throw;
            }
        }


        [JSInvokable]
        public async Task OnDateSelected(string date)
        {
            await Task.Delay(0);
            DateTime.TryParse(date, out DateTime selectedDate);
            // If parsing fails, selectedDate stays DateTime.MinValue and the stored text is "0001-01-01".
            SelectedDate = selectedDate.ToString("yyyy-MM-dd");
            Console.WriteLine($"선택된 날짜: {date}");

            // SelectedDate is not part of the rendered output; DropdownMenuClicked reads it later.
            StateHasChanged();
        }

        /// <summary>
        /// Called by a dropdown button's onclick. The order is: write the date onto the item, hide
        /// the dropdown through JS, then notify the host. The date is written onto the same object
        /// that is held in DropdownMenus, so it stays on that item.
        /// </summary>
        private async void DropdownMenuClicked(DropdownMenu menu)
        {
            // Stamps the menu item with the last selected date before it goes to the host.
            menu.DateStr = SelectedDate;
            Console.WriteLine($"{SelectedDate} - {menu.MenuName}");

            await HideDropdown();

            if (OnDropMenuClicked.HasDelegate)
            {
                await OnDropMenuClicked.InvokeAsync(menu);
            }
        }


        private async Task HideDropdown()
        {
            await JS.InvokeVoidAsync("fullCalendarInterop.hideDropdown", UniqueID);
        }


        #region ======================== Component Auto Create ========================
        /// <summary>
        /// Removes the JS calendar by id and then runs the base dispose. If the JS call throws, the
        /// base dispose is skipped and the error is logged.
        /// </summary>
        protected override async ValueTask OnBaseDisposeAsync()
        {
            try
            {
                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "fullCalendarInterop.removeControl", UniqueID);

                await base.OnBaseDisposeAsync();
            }
            catch (Exception ex)
            {

                // The user id comes from casting LoginInfo to Users; if LoginInfo is some other
                // type, the cast throws out of this catch block.
                JalveTec.Common.AppCommon.AppCommon.AppendErrorLog(ex, ((RxMES.Core.Model.Base.Users)AppDataSvc.LoginInfo).UserID);
            }
        }
        #endregion

    }
}
