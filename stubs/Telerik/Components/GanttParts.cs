// Stand-in for Telerik UI for Blazor (not served here): the parts of TelerikGantt (columns, views, tooltip
// template) and its state and event types. Written from the callers only.
using Microsoft.AspNetCore.Components;

namespace Telerik.Blazor.Components
{
    /// <summary>What the parts inside a TelerikGantt register with it (through a cascade).</summary>
    internal class GanttRegistry
    {
        public List<GanttColumn> Columns { get; } = new();
        public List<string> Views { get; } = new();
        public RenderFragment<GanttTooltipTemplateContext> Tooltip { get; set; }
        public Action Changed { get; set; }
    }

    /// <summary>A column of the task tree: Field shown with DisplayFormat, or Template given the task.</summary>
    public class GanttColumn : ComponentBase, IDisposable
    {
        [CascadingParameter] internal GanttRegistry Gantt { get; set; }
        [Parameter] public string Field { get; set; }
        [Parameter] public string Title { get; set; }
        [Parameter] public string Width { get; set; }
        [Parameter] public string HeaderClass { get; set; }
        [Parameter] public string DisplayFormat { get; set; }
        [Parameter] public ColumnTextAlign? TextAlign { get; set; }
        [Parameter] public bool Editable { get; set; } = true;
        [Parameter] public RenderFragment<object> Template { get; set; }

        protected override void OnInitialized()
        {
            Gantt?.Columns.Add(this);
            Gantt?.Changed();
        }

        public void Dispose()
        {
            Gantt?.Columns.Remove(this);
            Gantt?.Changed();
        }
    }

    public abstract class GanttViewBase : ComponentBase
    {
        [CascadingParameter] internal GanttRegistry Gantt { get; set; }
        internal abstract string Name { get; }

        protected override void OnInitialized()
        {
            Gantt?.Views.Add(Name);
            Gantt?.Changed();
        }
    }

    /// <summary>A day per slot.</summary>
    public class GanttWeekView : GanttViewBase { internal override string Name => "Week"; }
    /// <summary>A week per slot.</summary>
    public class GanttMonthView : GanttViewBase { internal override string Name => "Month"; }
    /// <summary>A month per slot.</summary>
    public class GanttYearView : GanttViewBase { internal override string Name => "Year"; }

    /// <summary>Shown while the mouse is over a task bar.</summary>
    public class GanttTooltipTemplate : ComponentBase
    {
        [CascadingParameter] internal GanttRegistry Gantt { get; set; }
        [Parameter] public RenderFragment<GanttTooltipTemplateContext> ChildContent { get; set; }
        protected override void OnInitialized() => Gantt?.Changed();
        protected override void OnParametersSet() { if (Gantt != null) Gantt.Tooltip = ChildContent; }
    }

    /// <summary>The task under the mouse: Title and DataAttributes "startDate", "endDate" (sortable date text) and "percent" (0 to 100).</summary>
    public class GanttTooltipTemplateContext
    {
        public string Title { get; set; }
        public Dictionary<string, string> DataAttributes { get; set; }
    }

    public class GanttState<TItem> { public ICollection<TItem> ExpandedItems { get; set; } }
    public class GanttStateEventArgs<TItem> { public GanttState<TItem> State { get; set; } }
    /// <summary>Item: a copy of the edited task holding the entered values.</summary>
    public class GanttUpdateEventArgs { public object Item { get; set; } }
}
