/*
 * Maps one column definition of a grid field set stored in system.EntityFieldDetail.
 * AppCommon.GetFields joins these rows to EntityFieldMaster by EmID, filters on the master's Name
 * and sorts by FieldIndex, so list order is column order. Stored columns go through BaseEntity's
 * GetProperty/SetProperty under their own names. The [NotMapped] members are plain auto-properties
 * that screens fill at run time, such as a cell template, an edit check and a code list.
 * CellEditingArgs carries one of these as the column being edited.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Elvavo.RxControls.Data.Entity;
using Microsoft.AspNetCore.Components;
using RxMES.Core.Model.BS;

namespace RxMES.Core.Model.System
{
    /// <summary>
    /// 필드셋의 열 정의 (system.EntityFieldDetail): 그리드 열의 필드, 제목, 폭/정렬/형식(Gc_*), 코드 바인딩, 합계, 옵션(OptionData, JSON 열). [NotMapped]는 실행 중에만 쓰는 값입니다.
    /// </summary>
    [Table("EntityFieldDetail", Schema = "system")]
    public class EntityFieldDetail : BaseEntity
    {
        [Key] public long EdID { get => GetProperty<long>(nameof(EdID)); set => SetProperty(nameof(EdID), value); }
        /// <summary>
        /// The join column of AppCommon.GetFields. Every detail row of one field set shares the
        /// same EmID as its EntityFieldMaster row.
        /// </summary>
        public long EmID { get => GetProperty<long>(nameof(EmID)); set => SetProperty(nameof(EmID), value); }
        /// <summary>
        /// The sort key of GetFields' ORDER BY. Two rows with the same index come back in an order
        /// the query leaves undefined, so keep the values distinct within a field set.
        /// </summary>
        public int FieldIndex { get => GetProperty<int>(nameof(FieldIndex)); set => SetProperty(nameof(FieldIndex), value); }
        public string FieldName { get => GetProperty<string>(nameof(FieldName)); set => SetProperty(nameof(FieldName), value); }
        public string FieldType { get => GetProperty<string>(nameof(FieldType)); set => SetProperty(nameof(FieldType), value); }
        public string FieldControlType { get => GetProperty<string>(nameof(FieldControlType)); set => SetProperty(nameof(FieldControlType), value); }
        public string ColumnName { get => GetProperty<string>(nameof(ColumnName)); set => SetProperty(nameof(ColumnName), value); }
        public string DisplayColumnName { get => GetProperty<string>(nameof(DisplayColumnName)); set => SetProperty(nameof(DisplayColumnName), value); }
        public bool UseColumnName { get => GetProperty<bool>(nameof(UseColumnName)); set => SetProperty(nameof(UseColumnName), value); }
        public string ColumnGroup { get => GetProperty<string>(nameof(ColumnGroup)); set => SetProperty(nameof(ColumnGroup), value); }
        public bool IsGroupColumn { get => GetProperty<bool>(nameof(IsGroupColumn)); set => SetProperty(nameof(IsGroupColumn), value); }
        /// <summary>
        /// Gc_Width, Gc_MinWidth and Gc_MaxWidth are independent ints. Nothing in this class keeps
        /// them in the order min ≤ width ≤ max.
        /// </summary>
        public int Gc_Width { get => GetProperty<int>(nameof(Gc_Width)); set => SetProperty(nameof(Gc_Width), value); }
        public int Gc_MinWidth { get => GetProperty<int>(nameof(Gc_MinWidth)); set => SetProperty(nameof(Gc_MinWidth), value); }
        public int Gc_MaxWidth { get => GetProperty<int>(nameof(Gc_MaxWidth)); set => SetProperty(nameof(Gc_MaxWidth), value); }
        public string Gc_Type { get => GetProperty<string>(nameof(Gc_Type)); set => SetProperty(nameof(Gc_Type), value); }
        public string Gc_Align { get => GetProperty<string>(nameof(Gc_Align)); set => SetProperty(nameof(Gc_Align), value); }
        public string Gc_DataFormat { get => GetProperty<string>(nameof(Gc_DataFormat)); set => SetProperty(nameof(Gc_DataFormat), value); }
        public string Gc_Mask { get => GetProperty<string>(nameof(Gc_Mask)); set => SetProperty(nameof(Gc_Mask), value); }
        public string Gc_Background { get => GetProperty<string>(nameof(Gc_Background)); set => SetProperty(nameof(Gc_Background), value); }
        public string Gc_Foreground { get => GetProperty<string>(nameof(Gc_Foreground)); set => SetProperty(nameof(Gc_Foreground), value); }
        /// <summary>
        /// Gc_Hide, Gc_ReadOnly and Gc_Fix are plain bools, separate from the per-row CheckEditable
        /// delegate below, which can refine editing row by row.
        /// </summary>
        public bool Gc_Hide { get => GetProperty<bool>(nameof(Gc_Hide)); set => SetProperty(nameof(Gc_Hide), value); }
        public bool Gc_ReadOnly { get => GetProperty<bool>(nameof(Gc_ReadOnly)); set => SetProperty(nameof(Gc_ReadOnly), value); }
        public bool Gc_Fix { get => GetProperty<bool>(nameof(Gc_Fix)); set => SetProperty(nameof(Gc_Fix), value); }
        /// <summary>
        /// Gc_Code_IsCodeBind and Gc_Code_Value are stored side by side. The runtime CodeItems list
        /// below has the same type that AppCommon.GetCodeItems returns, so a screen can keep a
        /// group's codes there.
        /// </summary>
        public bool Gc_Code_IsCodeBind { get => GetProperty<bool>(nameof(Gc_Code_IsCodeBind)); set => SetProperty(nameof(Gc_Code_IsCodeBind), value); }
        public string Gc_Code_Value { get => GetProperty<string>(nameof(Gc_Code_Value)); set => SetProperty(nameof(Gc_Code_Value), value); }
        public string Gc_Group_Type { get => GetProperty<string>(nameof(Gc_Group_Type)); set => SetProperty(nameof(Gc_Group_Type), value); }
        public string Class { get => GetProperty<string>(nameof(Class)); set => SetProperty(nameof(Class), value); }
        public string HeaderClass { get => GetProperty<string>(nameof(HeaderClass)); set => SetProperty(nameof(HeaderClass), value); }
        public string Flex { get => GetProperty<string>(nameof(Flex)); set => SetProperty(nameof(Flex), value); }
        public string DisplayContent { get => GetProperty<string>(nameof(DisplayContent)); set => SetProperty(nameof(DisplayContent), value); }
        /// <summary>
        /// The summary settings are all free text. SumFunctionFields is a single string, so any
        /// list of fields it carries has to be packed into and split from that one value.
        /// </summary>
        public string SumFunctionType { get => GetProperty<string>(nameof(SumFunctionType)); set => SetProperty(nameof(SumFunctionType), value); }
        public string SumFunctionFields { get => GetProperty<string>(nameof(SumFunctionFields)); set => SetProperty(nameof(SumFunctionFields), value); }
        public string SumText { get => GetProperty<string>(nameof(SumText)); set => SetProperty(nameof(SumText), value); }
        public string SubSumText { get => GetProperty<string>(nameof(SubSumText)); set => SetProperty(nameof(SubSumText), value); }
        public string TotalSumText { get => GetProperty<string>(nameof(TotalSumText)); set => SetProperty(nameof(TotalSumText), value); }
        public string TargetModelField { get => GetProperty<string>(nameof(TargetModelField)); set => SetProperty(nameof(TargetModelField), value); }
        public string TargetValueField { get => GetProperty<string>(nameof(TargetValueField)); set => SetProperty(nameof(TargetValueField), value); }
        public string TargetDisplayField { get => GetProperty<string>(nameof(TargetDisplayField)); set => SetProperty(nameof(TargetDisplayField), value); }
        public string SearchPopupType { get => GetProperty<string>(nameof(SearchPopupType)); set => SetProperty(nameof(SearchPopupType), value); }
        /// <summary>
        /// An int digit count kept apart from the Gc_DataFormat text, so the two can disagree about
        /// how many decimals a cell shows.
        /// </summary>
        public int DecimalLength { get => GetProperty<int>(nameof(DecimalLength)); set => SetProperty(nameof(DecimalLength), value); }
        public bool IsArrows { get => GetProperty<bool>(nameof(IsArrows)); set => SetProperty(nameof(IsArrows), value); }
        public bool IsCellMergingEnabled { get => GetProperty<bool>(nameof(IsCellMergingEnabled)); set => SetProperty(nameof(IsCellMergingEnabled), value); }
        public string Remark { get => GetProperty<string>(nameof(Remark)); set => SetProperty(nameof(Remark), value); }
        /// <summary>
        /// A mapped string dictionary, unlike the other columns. Read options with TryGetValue,
        /// because the indexer throws KeyNotFoundException for an option the row does not have.
        /// </summary>
        public Dictionary<string, string> OptionData { get => GetProperty<Dictionary<string, string>>(nameof(OptionData)); set => SetProperty(nameof(OptionData), value); }
        [NotMapped] public int GroupColumnIndex { get; set; }
        [NotMapped] public string FilterString { get; set; }
        /// <summary>
        /// A Blazor template that receives the row object as its context and returns the cell's
        /// render output. It starts null on a new instance.
        /// </summary>
        [NotMapped] public RenderFragment<object> Template { get; set; }
        /// <summary>
        /// A per-row edit check that receives the row object and returns whether its cell may be
        /// edited. It starts null, so callers must test it before invoking it.
        /// </summary>
        [NotMapped] public Func<object, bool> CheckEditable { get; set; }
        /// <summary>
        /// Starts null on a new instance, unlike AppCommon.CodeItems, which starts as an empty
        /// list. Test for null before enumerating it.
        /// </summary>
        [NotMapped] public List<GroupCodeItem> CodeItems { get; set; }
    }
}
