/*
 * Maps a program menu row of BASE_ProgramMenu. The key is the string MenuCode, so lookups compare
 * text, and every property is read and written through BaseEntity's GetProperty/SetProperty under
 * its own name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Elvavo.RxControls.Data.Entity;

namespace RxMES.Core.Model.Base
{
    /// <summary>
    /// 프로그램 메뉴 (BASE_ProgramMenu).
    /// </summary>
    [Table("BASE_ProgramMenu")]
    public class ProgramMenuV2 : BaseEntity
    {
        [Key] public string MenuCode { get => GetProperty<string>(nameof(MenuCode)); set => SetProperty(nameof(MenuCode), value); }
        public string MenuParentCode { get => GetProperty<string>(nameof(MenuParentCode)); set => SetProperty(nameof(MenuParentCode), value); }
        public string MenuName { get => GetProperty<string>(nameof(MenuName)); set => SetProperty(nameof(MenuName), value); }
        public string ContentURI { get => GetProperty<string>(nameof(ContentURI)); set => SetProperty(nameof(ContentURI), value); }
    }
}
