/*
 * Maps a per-item stock total of ST_ItemStockTotal. The key is ItemID itself, so the table has at
 * most one row per item. ItemMaster holds two of these as screen-only values.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Elvavo.RxControls.Data.Entity;

namespace RxMES.Core.Model.ST
{
    /// <summary>
    /// 품목별 재고 합계 (ST_ItemStockTotal).
    /// </summary>
    [Table("ST_ItemStockTotal")]
    public class ItemStockTotal : BaseEntity
    {
        [Key] public int ItemID { get => GetProperty<int>(nameof(ItemID)); set => SetProperty(nameof(ItemID), value); }
        public decimal Qty { get => GetProperty<decimal>(nameof(Qty)); set => SetProperty(nameof(Qty), value); }
    }
}
