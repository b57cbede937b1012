// Stand-in for Telerik UI for Blazor (not served here): the popup list shared by the combo box, drop-down list,
// multi-select and auto-complete stand-ins. Written from the callers only.
using System.Collections;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Telerik.DataSource;

namespace Telerik.Blazor.Components
{
    /// <summary>What the popup settings components reach through the cascade.</summary>
    public abstract class PopupListBase : ComponentBase
    {
        internal string PopupHeight { get; set; }
    }

    /// <summary>
    /// An input with a list that opens under it. Typing filters the list: with an OnRead handler the typed text
    /// goes to it as the first FilterDescriptor of the request (a handler that sets no Data keeps the last
    /// list); without one the component's Data is filtered by the text.
    /// </summary>
    public abstract class PopupListBase<TItem> : PopupListBase
    {
        protected bool Open;
        /// <summary>True while the input shows typed text rather than the chosen value.</summary>
        protected bool Typing;
        protected string Word = "";
        protected List<TItem> Shown;

        protected abstract IEnumerable<TItem> Items { get; }
        /// <summary>The field that is shown and filtered on.</summary>
        protected abstract string ShowField { get; }
        protected virtual StringFilterOperator Operator => StringFilterOperator.StartsWith;
        protected virtual int ReadPageSize => 0;
        protected virtual decimal RowHeight => 0;
        protected virtual RenderFragment<TItem> Template => null;
        protected virtual RenderFragment NoData => null;
        protected virtual bool HasRead => false;
        /// <summary>Raises OnRead and returns what the handler set as Data (null when it set none).</summary>
        protected virtual Task<IEnumerable> Read(DataSourceRequest request) => Task.FromResult<IEnumerable>(null);
        protected virtual bool Chosen(TItem item) => false;
        protected abstract Task Pick(TItem item);

        protected async Task Search(string word)
        {
            Word = word ?? "";
            if (HasRead)
            {
                var request = new DataSourceRequest { PageSize = ReadPageSize };
                if (Word.Length > 0)
                    request.Filters.Add(new FilterDescriptor(ShowField, Operator == StringFilterOperator.Contains
                        ? FilterOperator.Contains : FilterOperator.StartsWith, Word) { MemberType = typeof(string) });
                var data = await Read(request);
                if (data != null) Shown = data.Cast<TItem>().ToList();
            }
            else
                Shown = (Items ?? Enumerable.Empty<TItem>()).Where(i => Matches(EditorValue.Text(i, ShowField))).ToList();
            Open = true;
        }

        protected Task Type(ChangeEventArgs e)
        {
            Typing = true;
            return Search((string)e.Value);
        }

        protected void Close() => (Open, Typing, Word) = (false, false, "");

        bool Matches(string text) => Word.Length == 0 || text != null && (Operator == StringFilterOperator.Contains
            ? text.Contains(Word, StringComparison.OrdinalIgnoreCase) : text.StartsWith(Word, StringComparison.OrdinalIgnoreCase));

        protected Task Toggle()
        {
            if (!Open) return Search("");
            Close();
            return Task.CompletedTask;
        }

        /// <summary>The open list; an item is chosen on mouse-down, before the input loses focus.</summary>
        protected RenderFragment Popup => b =>
        {
            if (!Open) return;
            b.OpenElement(0, "ul");
            b.AddAttribute(1, "style", "position:absolute;z-index:1060;left:0;right:0;top:100%;margin:0;padding:0;list-style:none;"
                + $"background:#fff;border:1px solid #ccc;overflow:auto;max-height:{PopupHeight ?? "200px"}");
            if (Shown == null || Shown.Count == 0)
            {
                b.OpenElement(2, "li");
                b.AddAttribute(3, "style", "padding:4px 8px");
                if (NoData != null) b.AddContent(4, NoData); else b.AddContent(5, "No data");
                b.CloseElement();
            }
            else
                foreach (var item in Shown)
                {
                    b.OpenElement(6, "li");
                    b.AddAttribute(7, "style", "padding:4px 8px;cursor:pointer" + (RowHeight > 0 ? $";height:{RowHeight}px" : "")
                        + (Chosen(item) ? ";background:#e8f0fe" : ""));
                    b.AddAttribute(8, "onmousedown", EventCallback.Factory.Create(this, () => Pick(item)));
                    b.AddEventPreventDefaultAttribute(9, "onmousedown", true);
                    if (Template != null) b.AddContent(10, Template(item)); else b.AddContent(11, EditorValue.Text(item, ShowField));
                    b.CloseElement();
                }
            b.CloseElement();
        };
    }

    public class ComboBoxPopupSettings : ComponentBase
    {
        [CascadingParameter] internal PopupListBase List { get; set; }
        [Parameter] public string Height { get; set; }
        protected override void OnParametersSet() { if (List != null) List.PopupHeight = Height; }
    }

    public class DropDownListPopupSettings : ComponentBase
    {
        [CascadingParameter] internal PopupListBase List { get; set; }
        [Parameter] public string Height { get; set; }
        protected override void OnParametersSet() { if (List != null) List.PopupHeight = Height; }
    }

    public class ComboBoxReadEventArgs { public DataSourceRequest Request { get; set; } public IEnumerable Data { get; set; } public int Total { get; set; } }
    public class AutoCompleteReadEventArgs { public DataSourceRequest Request { get; set; } public IEnumerable Data { get; set; } }
    public class AutoCompleteCloseEventArgs { }
}
