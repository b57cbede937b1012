// WidgetTimeline이 호출하는 AppCommon.timelineInit: 할일(groups)별 한 줄에 기간(items)과 진행률을 vis-timeline으로 그린다.
window.AppCommon = window.AppCommon || {};

// items: [{ id, group, start, end(같은 날이면 null), content, progress("30%"), color(success|primary|warning), users }]
// groups: [{ id, content, order, frdate, todate }]
AppCommon.timelineInit = function (id, items, groups) {
    var el = document.getElementById(id);
    if (!el) return;
    if (el._rsTimeline) el._rsTimeline.destroy();

    function div(className, text) {
        var d = document.createElement('div');
        d.className = className;
        if (text != null) d.textContent = text;
        return d;
    }

    var groupSet = new vis.DataSet(groups.map(function (g) {
        var content = div('fw-bold', g.content);
        content.appendChild(div('text-muted fs-7 fw-normal', g.frdate + ' ~ ' + g.todate));
        return { id: g.id, content: content, order: g.order };
    }));
    var itemSet = new vis.DataSet(items.map(function (i) {
        var item = { id: i.id, group: i.group, start: i.start, content: i.content, progress: i.progress, color: i.color };
        if (i.end) item.end = i.end;
        return item;
    }));

    el._rsTimeline = new vis.Timeline(el, itemSet, groupSet, {
        stack: false,
        groupOrder: 'order',
        orientation: 'top',
        zoomKey: 'ctrlKey',
        template: function (item) {
            var box = div('rs-timeline-item');
            box.appendChild(div('fs-7', item.content));
            var bar = div('progress h-6px');
            var fill = div('progress-bar bg-' + item.color);
            fill.style.width = item.progress;
            bar.appendChild(fill);
            box.appendChild(bar);
            box.appendChild(div('fs-8 text-muted', item.progress));
            return box;
        }
    });
};
