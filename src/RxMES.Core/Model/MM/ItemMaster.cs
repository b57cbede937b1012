/*
 * Maps an item row of MM_ItemMaster and also carries screen-only state. AppCommon.LoadAsync reads
 * all rows ordered by ItemCode into AppMD.ItemMasters. AppMD.GetItemMaster filters that cache to
 * usable items, which AppMD.GetEditorSource offers to grid combo editors for the "ItemMaster"
 * source. Mapped columns go through BaseEntity's GetProperty/SetProperty, while the [NotMapped]
 * members are plain auto-properties.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Elvavo.RxControls.Data.Entity;
using RxMES.Core.Model.BS;
using RxMES.Core.Model.ST;

namespace RxMES.Core.Model.MM
{
    /// <summary>
    /// 품목 (MM_ItemMaster). [NotMapped] 속성은 화면용 값입니다 (선택 표시, 작업 수량, 태그 이미지, 재고 합계, 코드 항목).
    /// </summary>
    [Table("MM_ItemMaster")]
    public class ItemMaster : BaseEntity
    {
        [Key] public int ItemID { get => GetProperty<int>(nameof(ItemID)); set => SetProperty(nameof(ItemID), value); }
        public string ItemCode { get => GetProperty<string>(nameof(ItemCode)); set => SetProperty(nameof(ItemCode), value); }
        public string ItemName { get => GetProperty<string>(nameof(ItemName)); set => SetProperty(nameof(ItemName), value); }
        public string ItemSpec { get => GetProperty<string>(nameof(ItemSpec)); set => SetProperty(nameof(ItemSpec), value); }
        public string ItemType { get => GetProperty<string>(nameof(ItemType)); set => SetProperty(nameof(ItemType), value); }
        public string ItemUnit { get => GetProperty<string>(nameof(ItemUnit)); set => SetProperty(nameof(ItemUnit), value); }
        public string ItemAttr01 { get => GetProperty<string>(nameof(ItemAttr01)); set => SetProperty(nameof(ItemAttr01), value); }
        public decimal ItemSePrice { get => GetProperty<decimal>(nameof(ItemSePrice)); set => SetProperty(nameof(ItemSePrice), value); }
        /// <summary>
        /// Nullable. GetItemMaster tests IsUse == true, so a null value counts as not in use, the
        /// same as false.
        /// </summary>
        public bool? IsUse { get => GetProperty<bool?>(nameof(IsUse)); set => SetProperty(nameof(IsUse), value); }
        /// <summary>
        /// GetItemMaster drops rows where this is true, so an item is offered only when IsUse is
        /// true and IsRemove is false.
        /// </summary>
        public bool IsRemove { get => GetProperty<bool>(nameof(IsRemove)); set => SetProperty(nameof(IsRemove), value); }
        [NotMapped] public bool IsSelectedItem { get; set; }
        /// <summary>
        /// TempQty and TempDiffQty are ints, while the two quantities below are held as strings.
        /// </summary>
        [NotMapped] public int TempQty { get; set; }
        [NotMapped] public int TempDiffQty { get; set; }
        [NotMapped] public string WorkOrderQty { get; set; }
        [NotMapped] public string WorkOutQty { get; set; }
        [NotMapped] public TagImage TagImage { get; set; }
        /// <summary>
        /// Two separate ItemStockTotal values of the same type. Each starts null on a new instance.
        /// </summary>
        [NotMapped] public ItemStockTotal ItemStockSummary { get; set; }
        [NotMapped] public ItemStockTotal ItemStockSummary2 { get; set; }
        [NotMapped] public GroupCodeItem ItemAttr04Item { get; set; }
    }

    /// <summary>
    /// 품목 태그 이미지 (TagContents: base64 이미지).
    /// </summary>
    public class TagImage
    {
        public string TagContents { get; set; }
    }
}
