namespace RxMES.Core.Model.Base
{
    /// <summary>
    /// 로그인 사용자 (AppDataService.LoginInfo); Users와 같은 테이블(BASE_Users)입니다.
    /// </summary>
    public class UsersV2 : Users
    {
    }
}
