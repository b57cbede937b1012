/*
 * Maps an equipment row of PM_Equipment to an int key and a name, each stored through BaseEntity's
 * GetProperty/SetProperty under its own property name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Elvavo.RxControls.Data.Entity;

namespace RxMES.Core.Model.PM
{
    /// <summary>
    /// 설비 (PM_Equipment).
    /// </summary>
    [Table("PM_Equipment")]
    public class Equipment : BaseEntity
    {
        [Key] public int EquipID { get => GetProperty<int>(nameof(EquipID)); set => SetProperty(nameof(EquipID), value); }
        public string EquipName { get => GetProperty<string>(nameof(EquipName)); set => SetProperty(nameof(EquipName), value); }
    }
}
