/*
 * Tests the scheduling and tree components: a Gantt chart, a project timeline widget, a calendar
 * and a tree view. The timeline and the calendar pass their data to JavaScript, so their tests
 * read the recorded interop calls with ctx.JsCalls(name). Each entry there is one call's argument
 * list, and entries keep their order across every render in the same context. Callbacks that
 * JavaScript would make, such as the calendar's OnDateClick, are invoked directly with
 * InvokeAsync. The Gantt and tree tests check the rendered markup and also the changes written
 * back into the caller's own data objects.
 */
using System.Collections.ObjectModel;
using Bunit;
using JalveTec.RxComponents.C2024._01;
using JalveTec.RxComponents.C2024_01;
using JalveTec.RxComponents.Component;
using RxMES.Core.Model.SD;
using RxMES.Core.Model.System;
using Telerik.Blazor.Components;
using Xunit;

namespace JalveTec.RxComponents.Tests.Jobs;

public class ScheduleJobTests
{
    [Fact]
    public async Task J53_RsGantt_ShowsTasksAsATreeWithBarsAndAnEditRaisesUpdateItem()
    {
        using var ctx = new RxTestContext();
        // Task 1 is the parent of tasks 2 and 3, which makes it the only summary task.
        var data = new ObservableCollection<RsGantt.FlatModel>
        {
            new() { Id = 1, Title = "설계", Start = new(2025, 3, 3), End = new(2025, 3, 14), PercentComplete = 0.456 },
            new() { Id = 2, ParentId = 1, Title = "도면", Start = new(2025, 3, 3), End = new(2025, 3, 7), PercentComplete = 1 },
            new() { Id = 3, ParentId = 1, Title = "검토", Start = new(2025, 3, 10), End = new(2025, 3, 14), PercentComplete = 0.29 },
        };
        // The Id entry has no DisplayColumnName, and the header check below expects only the three
        // named columns.
        List<EntityFieldDetail> columns =
        [
            new() { FieldName = "Id" },
            new() { FieldName = "Title", DisplayColumnName = "작업", Gc_Width = 200 },
            new() { FieldName = "Start", DisplayColumnName = "시작", Gc_Type = "DateTime", Gc_Width = 100 },
            new() { FieldName = "PercentComplete", DisplayColumnName = "진행률", Gc_Width = 80 },
        ];
        GanttUpdateEventArgs updated = null;
        var cut = ctx.Render<RsGantt>(p => p.Add(x => x.Data, data).Add(x => x.ColumnsSource, columns)
            .Add(x => x.UpdateItem, (GanttUpdateEventArgs e) => updated = e));

        Assert.Equal(["작업", "시작", "진행률"], cut.FindAll("thead th").Select(th => th.TextContent));
        var rows = cut.FindAll("tbody tr");
        // The first cell starts with an expand arrow ▾ or ▸, which is trimmed before comparing
        // titles.
        Assert.Equal(["설계", "도면", "검토"], rows.Select(r => r.Children[0].TextContent.Trim().TrimStart('▾', '▸').Trim()));
        // 0.456 shows as "45", not "46", so the percentage is cut off rather than rounded.
        Assert.Equal("45", rows[0].Children[2].TextContent.Trim());
        Assert.Equal("29", rows[2].Children[2].TextContent.Trim());
        Assert.Contains("진행률:29", cut.FindAll(".gantt-tip")[2].TextContent);
        // Every task gets a bar, and only the parent task 1 is drawn as a summary.
        Assert.Equal(3, cut.FindAll(".gantt-bar").Count);
        Assert.Single(cut.FindAll(".gantt-summary"));
        // The first three buttons switch the scale; clicking Year marks that button active.
        Assert.Equal(["Week", "Month", "Year"], cut.FindAll("button[type=button]").Take(3).Select(b => b.TextContent));
        await cut.FindAll("button").First(b => b.TextContent == "Year").ClickAsync(new());
        Assert.Contains("active", cut.FindAll("button").First(b => b.TextContent == "Year").ClassName);

        // A double click on a row opens the edit dialog; its first input holds the title.
        await cut.FindAll("tbody tr")[0].DoubleClickAsync(new());
        await cut.Find("[role=dialog] input").ChangeAsync(new() { Value = "설계 변경" });
        await cut.FindAll("[role=dialog] button").First(b => b.TextContent == "Save").ClickAsync(new());

        var item = Assert.IsType<RsGantt.FlatModel>(updated.Item);
        // Only the title changed, so End keeps its original 2025-03-14.
        Assert.Equal((1, "설계 변경", new DateTime(2025, 3, 14)), (item.Id, item.Title, item.End));

        // 진행률 편집 템플릿: 입력한 백분율이 작업에 분수로 쓰인다
        var percent = ctx.Render(cut.Instance.PercentEditTemplete()(data[2]));
        // The template shows the stored fraction 0.29 as the percentage 29.
        Assert.Equal("29", percent.Find("input").GetAttribute("value"));
        await percent.Find("input").ChangeAsync(new() { Value = "57" });
        // Typing 57 writes 57 / 100 = 0.57 back into the task object itself.
        Assert.Equal(0.57, data[2].PercentComplete);
    }

    [Fact]
    public void J54_WidgetTimeline_DrawsTheProjectTodosWithProgress()
    {
        using var ctx = new RxTestContext();
        // Dates are set relative to today so that the expected percentages stay the same whenever
        // the test runs.
        var today = DateTime.Today;
        var todos = new ObservableCollection<ProjectTodo>
        {
            new() { ID = 3, Title = "시운전", FrDate = today.AddDays(5), ToDate = today.AddDays(5), Tags = "예정" },
            new() { ID = 1, Title = "설계", FrDate = today.AddDays(-20), ToDate = today.AddDays(-10) },
            new() { ID = 2, Title = "제작", FrDate = today.AddDays(-3), ToDate = today.AddDays(7) },
        };

        var cut = ctx.Render<WidgetTimeline>(p => p.Add(x => x.ID, "wt").Add(x => x.Project, new ProjectMaster { ProjectID = 9 }).Add(x => x.Todos, todos));

        // The chart element's id is the ID parameter followed by "_day".
        Assert.NotNull(cut.Find("#wt_day"));
        // timelineInit receives the element id, the items and the groups, in that order.
        var call = ctx.JsCalls("AppCommon.timelineInit").Single();
        Assert.Equal("wt_day", call[0]);
        var items = Assert.IsAssignableFrom<IEnumerable<WidgetTimeline.ChartItemDates>>(call[1]).ToList();
        var groups = Assert.IsAssignableFrom<IEnumerable<WidgetTimeline.ChartGroupDates>>(call[2]).ToList();
        Assert.Equal([(1L, 1), (2L, 2), (3L, 3)], groups.Select(g => (g.id, g.order)));
        Assert.Equal(["설계", "제작", "시운전"], groups.Select(g => g.content));
        // 설계 ended ten days ago, so 100%; 제작 runs from three days ago to seven days ahead, 3 of 10
        // days, so 30%; 시운전 has not started and gets 20% with warning.
        Assert.Equal([("100%", "success"), ("30%", "primary"), ("20%", "warning")], items.Select(i => (i.progress, i.color)));
        Assert.Equal([today.AddDays(-20).ToString("yyyy-MM-dd"), today.AddDays(-3).ToString("yyyy-MM-dd"), today.AddDays(5).ToString("yyyy-MM-dd")], items.Select(i => i.start));
        Assert.Equal([today.AddDays(-10).ToString("yyyy-MM-dd"), today.AddDays(7).ToString("yyyy-MM-dd"), null], items.Select(i => i.end));
        Assert.Equal(["", "", "예정"], items.Select(i => i.content));

        // 하루가 안 되는 진행 중 할 일
        ctx.Render<WidgetTimeline>(p => p.Add(x => x.ID, "wt2").Add(x => x.Todos, [new() { ID = 4, FrDate = DateTime.Now.AddHours(-1), ToDate = DateTime.Now.AddHours(2) }]));
        // Index 1 is the second timelineInit call in this context, the one made by the wt2 render.
        var shortTodo = Assert.IsAssignableFrom<IEnumerable<WidgetTimeline.ChartItemDates>>(ctx.JsCalls("AppCommon.timelineInit")[1][1]).Single();
        Assert.Equal(("0%", "primary"), (shortTodo.progress, shortTodo.color));

        // 할 일이 아직 없을 때(null): 빈 타임라인
        ctx.Render<WidgetTimeline>(p => p.Add(x => x.ID, "wt3"));
        Assert.Empty(Assert.IsAssignableFrom<IEnumerable<WidgetTimeline.ChartItemDates>>(ctx.JsCalls("AppCommon.timelineInit")[2][1]));
    }

    /// <summary>
    /// The calendar starts through fullCalendarInterop and turns each interop callback into the
    /// matching parameter callback.
    /// </summary>
    [Fact]
    public async Task J55_RwCalendar_InitialisesBindsEventsAndRaisesItsCallbacks()
    {
        using var ctx = new RxTestContext();
        string clicked = null, eventClicked = null, month = null;
        CalendarEvent moved = null, resized = null;
        DropdownMenu menuClicked = null;
        var cut = ctx.Render<RwCalendar>(p => p
            .Add(x => x.OnDateClicked, (string d) => clicked = d)
            .Add(x => x.OnEventClicked, (string id) => eventClicked = id)
            .Add(x => x.OnEventUpdated, (CalendarEvent e) => moved = e)
            .Add(x => x.OnDateChanged, (CalendarEvent e) => resized = e)
            .Add(x => x.OnSearchDateChanged, (string d) => month = d)
            .Add(x => x.OnDropMenuClicked, (DropdownMenu m) => menuClicked = m));

        // Initialization runs after the first render, so the test waits for the call.
        await RxTestContext.Until(() => ctx.JsCalls("fullCalendarInterop.initialize").Count > 0);
        var init = ctx.JsCalls("fullCalendarInterop.initialize").Single();
        var id = (string)init[0];
        // The first init argument is the id of the container's inner div.
        Assert.Equal(id, cut.Find(".calendar-container > div").Id);
        // The fourth init argument is false for a calendar rendered with only its callbacks set.
        Assert.Equal(false, init[3]);

        List<CalendarEvent> events = [new() { Id = "7", Title = "점검", Start = "2025-03-09" }];
        var menu = new DropdownMenu { MenuID = 1, MenuName = "작업 추가" };
        await cut.InvokeAsync(() => cut.Instance.DataBind(events, [menu]));
        // rebindEvents receives the calendar id and the same events list instance.
        Assert.Equal([id, events], ctx.JsCalls("fullCalendarInterop.rebindEvents").Single());

        await cut.InvokeAsync(() => cut.Instance.OnDateClick("2025-03-09"));
        await cut.InvokeAsync(() => cut.Instance.OnEventClick("7"));
        var dropped = new CalendarEvent { Id = "7", Start = "2025-03-11" };
        await cut.InvokeAsync(() => cut.Instance.OnEventUpdate(dropped));
        // OnDataChagned gets separate id, start and end strings and builds the CalendarEvent that
        // OnDateChanged receives.
        await cut.InvokeAsync(() => cut.Instance.OnDataChagned("7", "2025-03-11", "2025-03-13"));
        await cut.InvokeAsync(() => cut.Instance.OnSearchDateChanaged("2025-03-01"));
        // OnDateSelected records the date that the dropdown menu item later carries as DateStr.
        await cut.InvokeAsync(() => cut.Instance.OnDateSelected("2025-03-09"));
        // Clicking a menu button raises OnDropMenuClicked with the DropdownMenu object passed to
        // DataBind.
        await cut.Find("#dropdownMenu button").ClickAsync(new());

        Assert.Equal(("2025-03-09", "7", "2025-03-01"), (clicked, eventClicked, month));
        Assert.Same(dropped, moved);
        Assert.Equal(("7", "2025-03-11", "2025-03-13"), (resized.Id, resized.Start, resized.End));
        cut.WaitForAssertion(() => Assert.Same(menu, menuClicked));
        Assert.Equal("2025-03-09", menuClicked.DateStr);
        // After a menu choice the component asks JavaScript once to hide the dropdown.
        Assert.Equal([id], ctx.JsCalls("fullCalendarInterop.hideDropdown").Single());
        Assert.DoesNotContain("d-none", cut.Find("#dropdownMenu").ClassName);
    }

    /// <summary>
    /// A click selects one node, a drop moves the dragged node under the target, and a drop onto a
    /// node's own descendant is refused.
    /// </summary>
    [Fact]
    public async Task J56_RxTreeView_ClickSelectsAndDragAndDropMovesANode()
    {
        using var ctx = new RxTestContext();
        var root = new RxTreeItemData { Id = "0", Name = "완제품", IsExpanded = true };
        var a = new RxTreeItemData { Id = "1", Name = "부품A", Parent = root, IsExpanded = true };
        var b = new RxTreeItemData { Id = "2", Name = "부품B", Parent = root, IsExpanded = true };
        var bolt = new RxTreeItemData { Id = "3", Name = "볼트", Parent = a };
        root.Children.AddRange([a, b]);
        a.Children.Add(bolt);
        RxTreeItemData clicked = null;
        // 예비품 is a second top-level item with no parent, used later to test moving a root.
        var spare = new RxTreeItemData { Id = "4", Name = "예비품" };
        var cut = ctx.Render<RxTreeView>(p => p.Add(x => x.Items, [root, spare]).Add(x => x.OnItemClick, (RxTreeItemData i) => clicked = i));
        // Finds a rendered node by its name and fails unless exactly one node has that name.
        AngleSharp.Dom.IElement Node(string name) => cut.FindAll(".rx-tree-view-item").Single(e => e.QuerySelector(".item-name").TextContent == name);

        await Node("부품B").ClickAsync(new());
        Assert.Same(b, clicked);
        // Only the clicked node carries the selected class.
        Assert.Contains("selected", Node("부품B").ClassName);
        Assert.DoesNotContain("selected", Node("부품A").ClassName);

        // 다른 회로(사용자)가 그 사이 끌기를 시작해도 이 트리의 놓기는 제 노드를 옮긴다
        using var other = new RxTestContext();
        // A second context stands for another user's circuit with its own tree.
        var otherTree = other.Render<RxTreeView>(p => p.Add(x => x.Items, [new RxTreeItemData { Id = "9", Name = "남의 노드" }]));
        await Node("볼트").DragStartAsync(new());
        // A drag started in the other tree between this tree's drag start and drop must not change
        // what this tree drops, so the dragged node cannot be held in state shared between trees.
        await otherTree.Find(".rx-tree-view-item").DragStartAsync(new());
        await Node("부품B").DropAsync(new());

        // The move updates both child lists and the node's Parent.
        Assert.Empty(a.Children);
        Assert.Equal([bolt], b.Children);
        Assert.Same(b, bolt.Parent);
        // Names follow a depth-first walk of the expanded tree: 볼트 now appears under 부품B, and 부품B
        // gets the has-children class.
        Assert.Equal(["완제품", "부품A", "부품B", "볼트", "예비품"], cut.FindAll(".item-name").Select(e => e.TextContent));
        Assert.Contains("has-children", Node("부품B").ClassName);

        // 최상위 노드를 옮기면 최상위 목록에서 빠진다
        await Node("예비품").DragStartAsync(new());
        // Dropping the top-level 예비품 onto 부품A removes it from Items and places it as 부품A's child.
        await Node("부품A").DropAsync(new());
        Assert.Equal([root], cut.Instance.Items);
        Assert.Equal(["완제품", "부품A", "예비품", "부품B", "볼트"], cut.FindAll(".item-name").Select(e => e.TextContent));

        // 제 자손 위에 놓으면 아무것도 옮기지 않는다
        await Node("완제품").DragStartAsync(new());
        // 볼트 is a descendant of 완제품, so this drop would create a cycle; the tree, root's Parent
        // and the list stay as they were.
        await Node("볼트").DropAsync(new());
        Assert.Equal([root], cut.Instance.Items);
        Assert.Null(root.Parent);
        Assert.Equal(["완제품", "부품A", "예비품", "부품B", "볼트"], cut.FindAll(".item-name").Select(e => e.TextContent));

        // 읽기 전용 노드는 펼친 자식의 클릭도 알리지 않는다
        clicked = null;
        // RxTreeViewItem is rendered on its own for root, and index 1 is the row of its first
        // expanded child, 부품A.
        var readOnly = ctx.Render<RxTreeViewItem>(p => p.Add(x => x.Item, root).Add(x => x.IsReadOnly, true).Add(x => x.OnItemClick, (RxTreeItemData i) => clicked = i));
        await readOnly.FindAll(".rx-tree-view-item")[1].ClickAsync(new());
        Assert.Null(clicked);
    }
}
