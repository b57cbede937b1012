using RxMES.Core.Model.Base;

namespace JalveTec.Services
{
    /// <summary>
    /// 회로(사용자 연결)별 앱 상태: 로그인 사용자. 호스트가 로그인할 때 LoginInfo를 설정합니다.
    /// </summary>
    public class AppDataService
    {
        public UsersV2 LoginInfo { get; set; }

        /// <summary>로그인 사용자 아이디 (로그인 전이면 -1).</summary>
        public int UserID => LoginInfo?.UserID ?? -1;

        /// <summary>
        /// 화면 문구의 현지화: 공통 코드 그룹 "LOCALIZATION"에서 key(CodeValue)의 CodeName, 없으면 key 그대로.
        /// </summary>
        public string GetLocalizedString(string key)
        {
            return JalveTec.Common.AppCommon.AppCommon.GetCodeItem("LOCALIZATION", key)?.CodeName ?? key;
        }
    }
}
