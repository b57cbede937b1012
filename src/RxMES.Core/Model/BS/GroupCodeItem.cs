/*
 * Maps one common code: a CodeValue and its display CodeName within a GroupCode, scoped by company
 * and plant. AppCommon.LoadAsync caches every row ordered by GroupCode and CodeID, and all lookups
 * then match these fields in memory.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Elvavo.RxControls.Data.Entity;

namespace RxMES.Core.Model.BS
{
    /// <summary>
    /// 공통 코드 (BS_GroupCodeItem): GroupCode 묶음의 CodeValue → CodeName. CompCode/PlantCode/IsUse/IsRemove는 AppCommon.GetCodeItems의 조건입니다.
    /// </summary>
    [Table("BS_GroupCodeItem")]
    public class GroupCodeItem : BaseEntity
    {
        [Key] public int CodeID { get => GetProperty<int>(nameof(CodeID)); set => SetProperty(nameof(CodeID), value); }
        public string GroupCode { get => GetProperty<string>(nameof(GroupCode)); set => SetProperty(nameof(GroupCode), value); }
        /// <summary>
        /// Compared with == in AppCommon.GetCodeItem, so the match is case-sensitive. If a group
        /// repeats a value, the first row in CodeID order wins. AppDataService.GetLocalizedString
        /// uses this as the lookup key.
        /// </summary>
        public string CodeValue { get => GetProperty<string>(nameof(CodeValue)); set => SetProperty(nameof(CodeValue), value); }
        public string CodeName { get => GetProperty<string>(nameof(CodeName)); set => SetProperty(nameof(CodeName), value); }
        /// <summary>
        /// When the compCode or plantCode argument of GetCodeItems is null or empty, that test is
        /// skipped. A row whose CompCode is null is returned only in that case.
        /// </summary>
        public string CompCode { get => GetProperty<string>(nameof(CompCode)); set => SetProperty(nameof(CompCode), value); }
        public string PlantCode { get => GetProperty<string>(nameof(PlantCode)); set => SetProperty(nameof(PlantCode), value); }
        public bool IsUse { get => GetProperty<bool>(nameof(IsUse)); set => SetProperty(nameof(IsUse), value); }
        public bool IsRemove { get => GetProperty<bool>(nameof(IsRemove)); set => SetProperty(nameof(IsRemove), value); }
    }
}
