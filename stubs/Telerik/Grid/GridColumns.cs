// Stand-in for Telerik UI for Blazor (not served here): GridColumn, GridCheckboxColumn and GridExcelExport,
// written from the library's callers only. Columns draw nothing themselves: they register with the grid
// around them (a cascading value), and the grid draws the table from them.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components
{
    /// <summary>A data column; with Columns it is a header over the child columns given there.</summary>
    public class GridColumn : ComponentBase, IDisposable
    {
        [Parameter] public string Field { get; set; }
        [Parameter] public string Title { get; set; }
        [Parameter] public string Width { get; set; }
        [Parameter] public decimal MinResizableWidth { get; set; }
        [Parameter] public decimal MaxResizableWidth { get; set; }
        [Parameter] public ColumnTextAlign? TextAlign { get; set; }
        [Parameter] public bool Editable { get; set; }
        [Parameter] public bool Groupable { get; set; }
        [Parameter] public bool? Visible { get; set; }
        [Parameter] public bool Locked { get; set; }
        [Parameter] public string HeaderClass { get; set; }
        [Parameter] public RenderFragment<object> Template { get; set; }
        [Parameter] public RenderFragment<GridGroupHeaderTemplateContext> GroupHeaderTemplate { get; set; }
        [Parameter] public RenderFragment<FooterTemplateContext> FooterTemplate { get; set; }
        [Parameter] public RenderFragment Columns { get; set; }
        [Parameter] public Action<GridCellRenderEventArgs> OnCellRender { get; set; }

        [CascadingParameter] internal GridColumnRegistry Registry { get; set; }
        [CascadingParameter] internal GridColumn Parent { get; set; }

        protected override void OnInitialized() => Registry?.Add(this);

        /// <summary>A child column updates after the grid has drawn its table: the grid draws it again.</summary>
        protected override void OnParametersSet()
        {
            if (Parent != null) Registry?.Touch();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Columns == null) return;
            builder.OpenComponent<CascadingValue<GridColumn>>(0);
            builder.AddComponentParameter(1, "Value", this);
            builder.AddComponentParameter(2, "IsFixed", true);
            builder.AddComponentParameter(3, "ChildContent", Columns);
            builder.CloseComponent();
        }

        public void Dispose() => Registry?.Remove(this);
    }

    /// <summary>A column of check boxes that select rows; SelectAll puts one in the header.</summary>
    public class GridCheckboxColumn : ComponentBase, IDisposable
    {
        [Parameter] public bool SelectAll { get; set; }
        [Parameter] public bool? Visible { get; set; }
        [Parameter] public bool CheckBoxOnlySelection { get; set; }
        [Parameter] public string Width { get; set; }
        [Parameter] public Action<GridCellRenderEventArgs> OnCellRender { get; set; }

        [CascadingParameter] internal GridColumnRegistry Registry { get; set; }

        protected override void OnInitialized() => Registry?.Add(this);

        public void Dispose() => Registry?.Remove(this);
    }

    /// <summary>Export settings; the library exports through its own code, so this only holds them.</summary>
    public class GridExcelExport : ComponentBase
    {
        [Parameter] public string FileName { get; set; }
        [Parameter] public bool AllPages { get; set; }
    }

    /// <summary>The columns of one grid, in the order they were declared.</summary>
    internal sealed class GridColumnRegistry
    {
        internal readonly List<object> Items = new();
        internal int Generation;
        internal bool Settled, Touched;
        internal Action Refresh;

        /// <summary>A column added after the first render may sit anywhere among the others: the grid then
        /// re-creates all its columns (new Generation) so that they register again in declared order.</summary>
        internal void Add(object column)
        {
            if (!Settled) { Items.Add(column); return; }
            Settled = false;
            Items.Clear();
            Generation++;
            Refresh();
        }

        /// <summary>Asks the grid to draw once more in this render batch (not again until it has rendered).</summary>
        internal void Touch()
        {
            if (Touched) return;
            Touched = true;
            Refresh();
        }

        internal void Remove(object column) => Items.Remove(column);
    }
}
