/*
 * Defines the settings, event-argument and chart-data shapes used by the Rs components.
 * RsComponentSetting keeps its values in the base entity's property store, while the other classes
 * are plain property bags passed to event callbacks or used for chart and grid data. Several types
 * expose read-only strings or numbers computed from a stored enum or date on every read, so they
 * never go stale but are recalculated each time.
 */
using ApexCharts;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using RxMES.Core.Model.System;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace JalveTec.RsComponent
{
    /// <summary>
    /// Every property goes through GetProperty/SetProperty keyed by its own name via nameof, so
    /// renaming a property changes the key its value is stored under.
    /// </summary>
    public class RsComponentSetting : Elvavo.RxControls.Data.Entity.BaseEntity
    {
        public RsControlStyle ControlStyles { get => this.GetProperty<RsControlStyle>(nameof(ControlStyles)); set => this.SetProperty(nameof(ControlStyles), value); }

        public bool IsRequired { get => this.GetProperty<bool>(nameof(IsRequired)); set => this.SetProperty(nameof(IsRequired), value); }

        public bool ValidStatus { get => this.GetProperty<bool>(nameof(ValidStatus)); set => this.SetProperty(nameof(ValidStatus), value); }

        public bool UseFloatingLabel { get => this.GetProperty<bool>(nameof(UseFloatingLabel)); set => this.SetProperty(nameof(UseFloatingLabel), value); }

        public string Title { get => base.GetProperty<string>(nameof(Title)); set => this.SetProperty(nameof(Title), value); }

        public string PlaceHolder { get => base.GetProperty<string>(nameof(PlaceHolder)); set => this.SetProperty(nameof(PlaceHolder), value); }

    }

    /// <summary>
    /// Value and ItemSource are typed as object, so handlers must cast to whatever type the raising
    /// component supplied.
    /// </summary>
    public class RsNumericArgs
    {
        public object Value { get; set; }
        public object ItemSource { get; set; }
    }

    public class RsSelect2Args
    {
        public string Text { get; set; }
    }

    public class RsSelectArgs
    {
        public object Value { get; set; }
        public object Context { get; set; }
    }


    public class RsCheckBoxArgs
    {
        public bool IsChecked { get; set; }
        public object Item { get; set; }
    }

    public class RsSweetAlertArgs
    {
        public SweetAlertResult Result { get; set; }
    }

    /// <summary>
    /// Defaults describe a dialog with a btn btn-primary confirm button, the cancel button hidden
    /// and a Timer of 0.
    /// </summary>
    public class RsSweetAlertOption
    {

        public string Contents { get; set; }
        public SweetAlertIcons Icon { get; set; }

        public string IconName
        {
            get
            {
                // Lowercases the enum name, so a member named Warning would give warning; a value
                // with no named member gives its number as text.
                return this.Icon.ToString().ToLower();
            }
        }

        public string ConfirmTitle { get; set; } = "Save changes";
        public string ConfirmClass { get; set; } = "btn btn-primary";
        public string CancelTitle { get; set; } = "Cancel";

        public string CancelClass { get; set; } = "btn btn-light";

        public bool IsShowCancelButton { get; set; } = false;
        public int Timer { get; set; } = 0;

    }

    public class RsSelectBaseItem
    {
        public string DisplayText { get; set; }
        public object Value { get; set; }

        public object Tag { get; set; }
    }

    /// <summary>
    /// Carries both the row object and the item chosen in the cell, located by RowIndex and
    /// ColIndex.
    /// </summary>
    public class RsGridLinkItemChagnedEventArgs
    {
        public object RowItem { get; set; }

        public object SelectedItem { get; set; }
        public int RowIndex { get; set; }
        public int ColIndex { get; set; }

        public EntityFieldDetail Column { get; set; }
    }

    public class RsGridEventArgs
    {
        public object RowItem { get; set; }

        public string PropertyName { get; set; }
        public int RowIndex { get; set; }
        public int ColIndex { get; set; }

        public EntityFieldDetail Column { get; set; }

        public object Value { get; set; }
    }


    public class RsChartOption
    {
        public string Title { get; set; }
        public decimal Min { get; set; }
        public decimal Max { get; set; }
        /// <summary>
        /// UCL and LCL are nullable so either control limit can be absent, while CL always has a
        /// value, 0 unless set.
        /// </summary>
        public decimal? UCL { get; set; }
        public decimal? LCL { get; set; }
        public decimal CL { get; set; }
        public string Height { get; set; }

        public int DotCount { get; set; }

        /// <summary>
        /// Typed object, so labels may be strings, numbers or dates.
        /// </summary>
        public List<object> Labels { get; set; } = new List<object>();

        public List<RsChartSeries> Series { get; set; } = new List<RsChartSeries>();

        public List<RsChartOptionYAxis> Yaxis { get; set; } = new List<RsChartOptionYAxis>();
        /// <summary>
        /// A new option starts with an empty Yaxis list and an x axis of type category with its
        /// tooltip off.
        /// </summary>
        public RsChartOptionXAxis XAxis { get; set; } = new RsChartOptionXAxis();
    }

    public class RsChartOptionXAxis
    {
        public string Type { get; set; } = "category";
        public RsChartXAxisTooltip Tooltip { get; set; } = new RsChartXAxisTooltip() { Enabled = false };
    }

    public class RsChartXAxisTooltip
    {
        public bool Enabled { get; set; }
    }

    public class RsChartOptionYAxis
    {
        public bool opposite { get; set; }
        /// <summary>
        /// Nullable so either bound can be left absent.
        /// </summary>
        public decimal? min { get; set; }
        public decimal? max { get; set; }
    }

    public class RsChartSeries
    {
        public string Name { get; set; }

        public string Type
        {
            get
            {
                // Recomputed from SeriesType on each read; for a value with no named member
                // Enum.GetName returns null and ToLower throws NullReferenceException.
                return Enum.GetName<RsChartSeriesType>(this.SeriesType).ToLower();
            }
        }

        public bool Opposite { get; set; }
        public List<decimal> Data { get; set; } = new List<decimal>();
        public List<string> Labels { get; set; } = new List<string>();

        /// <summary>
        /// Date-stamped points kept alongside the plain numeric Data list.
        /// </summary>
        public List<rsChartDataItem> DateItem { get; set; } = new List<rsChartDataItem>();
        public RsChartSeriesType SeriesType { get; set; }
    }

    /// <summary>
    /// Same Type derivation as RsChartSeries, but Data holds date-stamped points;
    /// RsCompareChartSeries2 differs only in using string X values.
    /// </summary>
    public class RsCompareChartSeries
    {
        public string Name { get; set; }

        public string Type
        {
            get
            {
                return Enum.GetName<RsChartSeriesType>(this.SeriesType).ToLower();
            }
        }
        public bool Opposite { get; set; }
        public List<rsChartDataItem> Data { get; set; } = new List<rsChartDataItem>();
        public List<string> Labels { get; set; } = new List<string>();
        public RsChartSeriesType SeriesType { get; set; }
    }

    public class RsCompareChartSeries2
    {
        public string Name { get; set; }

        public string Type
        {
            get
            {
                return Enum.GetName<RsChartSeriesType>(this.SeriesType).ToLower();
            }
        }
        public bool Opposite { get; set; }
        public List<rsChartDataItem2> Data { get; set; } = new List<rsChartDataItem2>();
        public List<string> Labels { get; set; } = new List<string>();
        public RsChartSeriesType SeriesType { get; set; }
    }

    public class rsChartDataItem
    {
        public DateTime X { get; set; }
        public decimal Y { get; set; }
    }

    public class rsChartDataItem2
    {
        public string X { get; set; }
        public decimal Y { get; set; }
    }

    public class RsAmColChartDataItem
    {
        public int ItemLCL { get; set; }

        public int ItemUCL { get; set; }
        public string ItemName { get; set; }
        public int ItemValue { get; set; }


        public decimal? ItemWeight { get; set; }

        public int ItemCount { get; set; }

        public int Idx { get; set; }

        public string ItemUnit { get; set; }

        public string Category { get; set; }

        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Recomputed from CreateDate on every read through the ToUnixTimeMilliseconds extension;
        /// nothing is cached.
        /// </summary>
        public decimal CreateDateUnix
        {
            get
            {
                return this.CreateDate.ToUnixTimeMilliseconds();
            }
        }

        public string CreateDateString
        {
            get
            {
                // 24-hour time with the date dropped, e.g. 2:05:09 PM gives 14:05:09; the colon in
                // a custom format is the current culture's time separator.
                return this.CreateDate.ToString("HH:mm:ss");
            }
        }
    }

    /// <summary>
    /// Rates are stored fields, not derived from the quantities, so whoever fills an item must keep
    /// them consistent.
    /// </summary>
    public class RsAmGridDataItem
    {
        public string EquipCode { get; set; }

        public string LineCode { get; set; }

        public decimal TotalQty { get; set; }

        public decimal EquipQty { get; set; }

        public decimal Good_Rate { get; set; }

        public decimal Need_Qty { get; set; }

        public decimal Need_Rate { get; set; }


        public decimal Over_Qty { get; set; }

        public decimal Over_Rate { get; set; }

        public decimal ItemAvgWeight { get; set; }

        public string ItemName { get; set; }

    }

    public class RsAmChartCL
    {
        public decimal Avg { get; set; }
        public decimal Lcl { get; set; }
        public decimal Ucl { get; set; }

    }

    public class RsPieChartItem
    {
        public string Category { get; set; }

        public decimal Value { get; set; }
    }

    /// <summary>
    /// Its own Class and Style are separate fields from those inside RowState; setting one does not
    /// change the other.
    /// </summary>
    public class RowEventArgs
    {
        public string Class { get; set; }
        public string Style { get; set; }
        public object Item { get; set; }
        public RowStateData RowState { get; set; }

    }
    /// <summary>
    /// Likewise keeps Class and Style apart from CellState and RowState, and bundles the value
    /// change in CellValueState.
    /// </summary>
    public class CellEventArgs
    {

        public string Class { get; set; }
        public string Style { get; set; }
        public object Item { get; set; }

        public string CellContents { get; set; }
        public CellStateData CellState { get; set; }
        public RowStateData RowState { get; set; }
        public EntityFieldDetail Column { get; set; }
        public CellValueState CellValueState { get; set; }

    }

    /// <summary>
    /// Defaults to a single column with empty text; Width is 0 unless set.
    /// </summary>
    public class ColumnGroupStatus
    {
        public string Text { get; set; } = "";
        public int ColSpan { get; set; } = 1;

        public bool IsFix { get; set; }

        public int Width { get; set; }
    }
    

    /// <summary>
    /// Pairs the value before and after an edit with the row and column it happened in.
    /// </summary>
    public class CellValueState
    {
        public object OldValue { get; set; }
        public object NewValue { get; set; }

        public object RowItem { get; set; }

        public EntityFieldDetail Column { get; set; }
    }

    public class CellCodeItem
    {
        /// <summary>
        /// Stored as long, wider than the int indexes used elsewhere.
        /// </summary>
        public long CodeID { get; set; }

        public string CodeName { get; set; }

        public string CodeValue { get; set; }
    }
    

    public class RowStateData
    {
        public object Item { get; set; }
        public int RowIndex { get; set; }

        public string Class { get; set; }
        public string Style { get; set; }

    }

    public class CellStateData
    {
        public object RowItem { get; set; }

        public EntityFieldDetail Column { get; set; }
        public int CellIndex { get; set; }

        public string Class { get; set; }
        public string Style { get; set; }

        public string CellContents { get; set; }

    }

    
    /// <summary>
    /// Items has no initializer and stays null until assigned, unlike the list properties above,
    /// which start empty.
    /// </summary>
    public class RxGridPopupState
    {
        public RxGridPopupResult Result { get; set; }

        public object Item { get; set; }

        public List<object> Items { get; set; }
    }

}
