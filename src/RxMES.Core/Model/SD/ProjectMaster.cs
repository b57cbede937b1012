/*
 * Maps the long ProjectID key of SD_ProjectMaster, which is the only property this class declares.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Elvavo.RxControls.Data.Entity;

namespace RxMES.Core.Model.SD
{
    /// <summary>
    /// 프로젝트 (SD_ProjectMaster).
    /// </summary>
    [Table("SD_ProjectMaster")]
    public class ProjectMaster : BaseEntity
    {
        [Key] public long ProjectID { get => GetProperty<long>(nameof(ProjectID)); set => SetProperty(nameof(ProjectID), value); }
    }
}
