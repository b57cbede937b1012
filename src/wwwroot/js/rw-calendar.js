// RwCalendar가 호출하는 fullCalendarInterop (FullCalendar 6.1.15, 월 달력).
// 날짜 클릭, 일정 클릭/이동/기간 변경, 날짜 선택, 월 변경을 [JSInvokable] 메서드로 돌려준다.
var fullCalendarInterop = {
    calendars: {},

    // CalendarEvent { id, title, start, end, type, bgColor, isHoldItem, displayContent1, displayContent2 }
    toEvent: function (e) {
        return {
            id: e.id, title: e.title, start: e.start, end: e.end || null,
            backgroundColor: e.bgColor, borderColor: e.bgColor,
            editable: e.isHoldItem !== 'true',
            extendedProps: { type: e.type, isHoldItem: e.isHoldItem, displayContent1: e.displayContent1, displayContent2: e.displayContent2 }
        };
    },

    toCalendarEvent: function (e) {
        var p = e.extendedProps;
        return {
            id: e.id, title: e.title, start: e.startStr, end: e.endStr || null, type: p.type, bgColor: e.backgroundColor,
            isHoldItem: p.isHoldItem, displayContent1: p.displayContent1, displayContent2: p.displayContent2
        };
    },

    dateString: function (d) {
        return d.getFullYear() + '-' + String(d.getMonth() + 1).padStart(2, '0') + '-' + String(d.getDate()).padStart(2, '0');
    },

    // 컴포넌트가 달력 뒤에 그리는 id="dropdownMenu" 요소
    dropdown: function (id) {
        var el = document.getElementById(id);
        var menu = el && el.parentElement.nextElementSibling;
        while (menu && menu.id !== 'dropdownMenu') menu = menu.nextElementSibling;
        return menu;
    },

    initialize: function (id, events, dotNet, isShowDropDownMenu) {
        var el = document.getElementById(id);
        if (!el) return;
        fullCalendarInterop.removeControl(id);
        var self = fullCalendarInterop;

        var calendar = new FullCalendar.Calendar(el, {
            initialView: 'dayGridMonth',
            editable: true,
            selectable: true,
            dayMaxEvents: true,
            events: events.map(self.toEvent),
            eventContent: function (arg) {
                var p = arg.event.extendedProps;
                var box = document.createElement('div');
                box.className = 'fc-event-title px-1';
                [arg.event.title, p.displayContent1, p.displayContent2].forEach(function (text) {
                    if (!text) return;
                    var line = document.createElement('div');
                    line.textContent = text;
                    box.appendChild(line);
                });
                return { domNodes: [box] };
            },
            dateClick: function (info) {
                dotNet.invokeMethodAsync('OnDateClick', info.dateStr);
                // 날짜 메뉴: 메뉴 단추가 있으면 누른 자리에 보인다
                var menu = self.dropdown(id);
                if (menu && (isShowDropDownMenu || menu.querySelector('button'))) {
                    menu.style.display = 'block';
                    var parent = menu.offsetParent ? menu.offsetParent.getBoundingClientRect() : { left: 0, top: 0 };
                    menu.style.left = (info.jsEvent.clientX - parent.left) + 'px';
                    menu.style.top = (info.jsEvent.clientY - parent.top) + 'px';
                }
            },
            select: function (info) {
                dotNet.invokeMethodAsync('OnDateSelected', self.dateString(info.start));
            },
            eventClick: function (info) {
                dotNet.invokeMethodAsync('OnEventClick', info.event.id);
            },
            // 일정을 다른 날로 옮기면 일정 전체, 기간을 늘이거나 줄이면 id와 새 시작/끝
            eventDrop: function (info) {
                dotNet.invokeMethodAsync('OnEventUpdate', self.toCalendarEvent(info.event));
            },
            eventResize: function (info) {
                dotNet.invokeMethodAsync('OnDataChagned', info.event.id, info.event.startStr, info.event.endStr);
            },
            // 보이는 첫 날(앞 달의 날일 수 있다)
            datesSet: function (info) {
                dotNet.invokeMethodAsync('OnSearchDateChanaged', self.dateString(info.start));
            }
        });
        calendar.render();

        // 메뉴 밖을 누르면 메뉴를 닫는다
        var outside = function (e) {
            var menu = self.dropdown(id);
            if (menu && !menu.contains(e.target) && !el.contains(e.target)) menu.style.display = 'none';
        };
        document.addEventListener('mousedown', outside);
        self.calendars[id] = { calendar: calendar, outside: outside };
    },

    rebindEvents: function (id, items) {
        var c = fullCalendarInterop.calendars[id];
        if (!c) return;
        c.calendar.batchRendering(function () {
            c.calendar.removeAllEvents();
            items.forEach(function (e) { c.calendar.addEvent(fullCalendarInterop.toEvent(e)); });
        });
    },

    addEvent: function (id, item) {
        var c = fullCalendarInterop.calendars[id];
        if (c) c.calendar.addEvent(fullCalendarInterop.toEvent(item));
    },

    hideDropdown: function (id) {
        var menu = fullCalendarInterop.dropdown(id);
        if (menu) menu.style.display = 'none';
    },

    removeControl: function (id) {
        var c = fullCalendarInterop.calendars[id];
        if (!c) return;
        delete fullCalendarInterop.calendars[id];
        document.removeEventListener('mousedown', c.outside);
        c.calendar.destroy();
    }
};
