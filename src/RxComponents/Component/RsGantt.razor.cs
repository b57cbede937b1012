/*
 * Renders a Telerik Gantt's columns from field metadata and keeps its task rows expanded.
 * _Bind_ColumnTemplate turns one EntityFieldDetail into a GanttColumn, choosing a date, percent or
 * plain column. The percent column uses PercentTemplete to show the stored fraction as a whole
 * number, and PercentEditTemplete offers a numeric box that writes edits back to the row. Expand
 * and the two state handlers set the Gantt state's expanded items to the whole Data collection, so
 * they need GanttRef and Data to be set. OnParametersSet resets the error boundary on each
 * parameter update.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.ObjectModel;
using RxMES.Core.Model.System;
using BlazorDownloadFile;
using static Microsoft.AspNetCore.Components.Web.RenderMode;
using MiniExcelLibs;
using MiniExcelLibs.OpenXml;

using System.Dynamic;
using MiniExcelLibs.Utils;
using JalveTec.RxComponents._keenthemes;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using JalveTec.Services;
using JalveTec.Common.Services;

namespace JalveTec.RxComponents.Component;

public partial class RsGantt:ComponentBase
{
    /// <summary>
    /// Null until assigned; OnParametersSet recovers it only when it is set, so a new set of
    /// parameters clears an error the boundary caught earlier.
    /// </summary>
    private ErrorBoundary errorBoundary;

    [Parameter] public List<EntityFieldDetail> ColumnsSource { get; set; } = new List<EntityFieldDetail>();
    [Parameter] public string ParentIdField { get; set; } = null;

    [Parameter] public string TreeWidth { get; set; } = "35%";

    [Parameter] public bool EditMode { get; set; } = false;
    
    
    
    [Inject] AppDataService AppDataSvc { get; set; } =null;
    [Inject] IBlazorDownloadFileService DownFileService { get; set; } =null;
    [Inject] NavigationManager NavManager { get; set; } = null;
    [Inject] CommonJSRuntime JS { get; set; } = null;
    [Inject] RxComponents._keenthemes.IKTTheme KTTheme { get; set; } = null;
    /// <summary>
    /// One Gantt task row. PercentComplete holds a fraction (0.5 means half done) that both percent
    /// templates scale by 100, and ParentId is nullable so a row can have no parent.
    /// </summary>
    public class FlatModel
    {
        public int Id { get; set; }
        public int? ParentId { get; set; }
        public string Title { get; set; }
        public double PercentComplete { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        
        public string CustName { get; set; }
    }
    
    protected override void OnParametersSet()
    {
        errorBoundary?.Recover();
    }
    
    /// <summary>
    /// Reads the current Gantt state, replaces its expanded items with every row in Data and
    /// applies it, which expands the whole tree on demand; GanttRef must already be set.
    /// </summary>
    public async void Expand()
    {
        var gridState = GanttRef.GetState();
        gridState.ExpandedItems = Data;
        await GanttRef.SetStateAsync(gridState);
    }
    
    private void OnStateInitHandler(GanttStateEventArgs<FlatModel> args)
    {
        args.State.ExpandedItems = this.Data; // every item is expanded initially
    }
    
    private void OnStateChangedHandler(GanttStateEventArgs<FlatModel> args)
    {
        args.State.ExpandedItems = this.Data; // keep every item expanded all the time
    }

    [Parameter]public ObservableCollection<FlatModel> Data { get; set; }

    [Parameter]public TelerikGantt<FlatModel> GanttRef{ get; set; }
    
    [Parameter]
    public EventCallback<GanttUpdateEventArgs> UpdateItem { get; set; }
    
    public RenderFragment<object> _Bind_ColumnTemplate(EntityFieldDetail column) => context => builder =>
    {
        // Alignment defaults to Center; only the exact strings "Right" and "Left" change it, so
        // "right" or a null Gc_Align stays centered.
        ColumnTextAlign columnTextAlign = ColumnTextAlign.Center;
        
        
        
        
        if (column.Gc_Align == "Right")
            columnTextAlign = ColumnTextAlign.Right;
        else if (column.Gc_Align == "Left")
            columnTextAlign = ColumnTextAlign.Left;
        
        
         // Gc_Width is taken as pixels, so a width of 120 gives "120px".
         var colwidth = column.Gc_Width.ToString() + "px";
         bool gcedit = column.Gc_ReadOnly ? false : true;
        
        // The type test runs before the field-name test, so a PercentComplete field whose Gc_Type
        // is "DateTime" gets a date column. Date columns use the short date pattern and, unlike
        // the other two branches, pass no Editable value, so Gc_ReadOnly has no effect on them.
        if (column.Gc_Type == "DateTime")
        {
            builder.OpenComponent<GanttColumn>(0);
            builder.AddComponentParameter(1, "Field", column.FieldName);
            builder.AddComponentParameter(2, "DisplayFormat", "{0:d}");
            builder.AddComponentParameter(3, "Width", colwidth);
            builder.AddComponentParameter(4, "Title", column.DisplayColumnName);
            builder.AddComponentParameter(5, "TextAlign", columnTextAlign);
            builder.CloseComponent();
        }
        else if (column.FieldName == "PercentComplete")
        {
            // Each branch uses its own range of sequence numbers, so the renderer never sees one
            // number reused for a different parameter.
            builder.OpenComponent<GanttColumn>(6);
            builder.AddComponentParameter(7, "Field", column.FieldName);
            builder.AddComponentParameter(8, "Title", column.DisplayColumnName);
            builder.AddComponentParameter(9, "Template", PercentTemplete());
            builder.AddComponentParameter(10, "Width", colwidth);
            builder.AddComponentParameter(11, "TextAlign", columnTextAlign);
            builder.AddComponentParameter(12, "Editable", gcedit);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<GanttColumn>(13);
            builder.AddComponentParameter(14, "Field", column.FieldName);
            builder.AddComponentParameter(15, "Title", column.DisplayColumnName);
            builder.AddComponentParameter(16, "Width", colwidth);
            builder.AddComponentParameter(17, "TextAlign", columnTextAlign);
            builder.AddComponentParameter(18, "Editable", gcedit);
            builder.CloseComponent();
        }
        
    };

    public RenderFragment<object>  PercentTemplete() => context => builder =>
    {
        
        // The context is expected to be a FlatModel row; the cast gives null for anything else.
        var flatModel = context as FlatModel;
        
        // PercentComplete holds a fraction, so it is scaled to a whole percent and cut, not
        // rounded: 0.456 gives 45 and 0.999 gives 99. Scaled as decimal, so 0.29 gives 29.
        double 진행률 = (double)Math.Truncate((decimal)flatModel.PercentComplete * 100);
        // Only the number is rendered, with no percent sign after it.
        builder.OpenElement(0, "span");
        builder.AddContent(1, 진행률);
        builder.CloseElement();
        
    };
    
    public RenderFragment<object>  PercentEditTemplete() => context => builder =>
    {
        
        var flatModel = context as FlatModel;
        
        // Shows the stored fraction as a whole percent from 0 to 100 in steps of 1, so 0.5 shows
        // as 50; a typed percent is stored back as a fraction.
        double 진행률 = (double)Math.Truncate((decimal)flatModel.PercentComplete * 100);

        
        
        builder.OpenComponent<TelerikNumericTextBox<double>>(0);
        builder.AddComponentParameter(1, "Value", 진행률);
        builder.AddComponentParameter(2, "Min", 0d);
        builder.AddComponentParameter(3, "Step", 1d);
        builder.AddComponentParameter(4, "Max", 100d);
        // The edit changes the captured row object in place, so typing 45 stores 0.45 on it;
        // nothing here invokes UpdateItem.
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<double>(this, value => flatModel.PercentComplete = value / 100));
        builder.CloseComponent();
        
    };
    
    
    
}
