// Stand-in for Telerik UI for Blazor (not served here): a title-bar button of TelerikWindow. Written from the callers only.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telerik.Blazor.Components
{
    /// <summary>A window action by Name: "Close", "Minimize" or "Maximize".</summary>
    public class WindowAction : ComponentBase
    {
        [CascadingParameter] internal TelerikWindow Window { get; set; }
        [Parameter] public string Name { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "button");
            b.AddAttribute(1, "type", "button");
            b.AddAttribute(2, "title", Name);
            b.AddAttribute(3, "style", "border:0;background:none;padding:0 4px");
            b.AddAttribute(4, "onclick", EventCallback.Factory.Create(this, () => Window.Act(Name)));
            b.AddEventStopPropagationAttribute(5, "onmousedown", true);
            b.AddContent(6, Name switch { "Close" => "✕", "Minimize" => "—", "Maximize" => "☐", _ => Name });
            b.CloseElement();
        }
    }

    /// <summary>Only named as the type of a cascading parameter; nothing supplies or calls it.</summary>
    public class DialogFactory { }
}
