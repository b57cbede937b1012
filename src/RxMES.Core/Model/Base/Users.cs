/*
 * Maps a user row of BASE_Users. UsersV2 derives from it and is the type that AppCommon.LoadAsync
 * caches and AppDataService.LoginInfo holds.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Elvavo.RxControls.Data.Entity;

namespace RxMES.Core.Model.Base
{
    /// <summary>
    /// 사용자 (BASE_Users). CompCode/PlantCode/IsUse는 AppCommon.GetUsers의 조건입니다.
    /// </summary>
    [Table("BASE_Users")]
    public class Users : BaseEntity
    {
        /// <summary>
        /// The value -1 stands for no user in AppDataService.UserID and in CommonJSRuntime's Try
        /// calls.
        /// </summary>
        [Key] public int UserID { get => GetProperty<int>(nameof(UserID)); set => SetProperty(nameof(UserID), value); }
        /// <summary>
        /// AppCommon.GetUsers searches this and UserName with a case-sensitive Contains and treats
        /// null as an empty string.
        /// </summary>
        public string LoginID { get => GetProperty<string>(nameof(LoginID)); set => SetProperty(nameof(LoginID), value); }
        public string UserName { get => GetProperty<string>(nameof(UserName)); set => SetProperty(nameof(UserName), value); }
        public string CompCode { get => GetProperty<string>(nameof(CompCode)); set => SetProperty(nameof(CompCode), value); }
        public string PlantCode { get => GetProperty<string>(nameof(PlantCode)); set => SetProperty(nameof(PlantCode), value); }
        public bool IsUse { get => GetProperty<bool>(nameof(IsUse)); set => SetProperty(nameof(IsUse), value); }
    }
}
