/*
 * Maps the system.EntityFieldMaster table to an entity whose properties all read and write through
 * the inherited GetProperty/SetProperty. Each property is keyed by its own name through nameof, so
 * renaming a property also changes the key its value is stored under.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Elvavo.RxControls.Data.Entity;

namespace RxMES.Core.Model.System
{
    /// <summary>
    /// 필드셋 (system.EntityFieldMaster): 엔티티 모델의 그리드 열 묶음. OptionData는 JSON 열입니다.
    /// </summary>
    [Table("EntityFieldMaster", Schema = "system")]
    public class EntityFieldMaster : BaseEntity
    {
        /// <summary>
        /// [Key] from DataAnnotations marks EmID as the primary key. Its getter and setter go
        /// through the same name-keyed store as the other properties.
        /// </summary>
        [Key] public long EmID { get => GetProperty<long>(nameof(EmID)); set => SetProperty(nameof(EmID), value); }
        public string Name { get => GetProperty<string>(nameof(Name)); set => SetProperty(nameof(Name), value); }
        public string EntityModelName { get => GetProperty<string>(nameof(EntityModelName)); set => SetProperty(nameof(EntityModelName), value); }
        public string EntityModelFullName { get => GetProperty<string>(nameof(EntityModelFullName)); set => SetProperty(nameof(EntityModelFullName), value); }
        public string RowRenderTemplate { get => GetProperty<string>(nameof(RowRenderTemplate)); set => SetProperty(nameof(RowRenderTemplate), value); }
        public string Remark { get => GetProperty<string>(nameof(Remark)); set => SetProperty(nameof(Remark), value); }
        /// <summary>
        /// The dictionary holds string keys and string values, so any option value must be kept as
        /// text.
        /// </summary>
        public Dictionary<string, string> OptionData { get => GetProperty<Dictionary<string, string>>(nameof(OptionData)); set => SetProperty(nameof(OptionData), value); }
    }
}
