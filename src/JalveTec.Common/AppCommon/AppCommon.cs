using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvavo.RxControls.Data.Entity;
using Elvavo.RxEntityFramework.DbDac;
using JalveTec.Services;
using RxMES.Core.Model.Base;
using RxMES.Core.Model.BS;
using RxMES.Core.Model.MM;
using RxMES.Core.Model.System;

namespace JalveTec.Common.AppCommon
{
    /// <summary>
    /// 앱 공용 설정과 도우미 (정적 멤버): 연결 문자열과 DB 종류, DAC 생성, 업로드 폴더, 다운로드 등록, 오류/이벤트 로그,
    /// 코드/사용자/품목 캐시(LoadAsync로 DB에서 읽음), 필드셋 조회.
    /// 호스트는 시작할 때 Mesnstr, DataBaseType, UploadImgPath, UnsafeUploadPath를 설정하고 LoadAsync()를 부릅니다.
    /// </summary>
    public class AppCommon
    {
        /// <summary>MES DB 연결 문자열.</summary>
        public static string Mesnstr { get; set; }

        public static DataBaseTypes DataBaseType { get; set; } = DataBaseTypes.MySQL;

        /// <summary>업로드 컴포넌트의 기본 저장 폴더.</summary>
        public static string UploadImgPath { get; set; }

        /// <summary>RsFileDownload가 읽고 지우는 파일 폴더.</summary>
        public static string UnsafeUploadPath { get; set; }

        /// <summary>일회용 다운로드 키 → 파일 (호스트의 /api/download/{key}가 읽음).</summary>
        public static ConcurrentDictionary<string, RsFileInfo> FileDownloadRegistry { get; } = new ConcurrentDictionary<string, RsFileInfo>();

        /// <summary>공통 코드 (LoadAsync가 채움).</summary>
        public static List<GroupCodeItem> CodeItems { get; set; } = new List<GroupCodeItem>();

        private static List<UsersV2> Users { get; set; } = new List<UsersV2>();

        public static BaseDac CreateDac()
        {
            BaseDac dac = DataBaseType == DataBaseTypes.SQL ? new SqlDac() : new MySqlDac();
            dac.ConnectionString = Mesnstr;
            return dac;
        }

        public static BaseDac CreateBaseDac() => CreateDac();

        /// <summary>공통 코드, 사용자, 품목을 DB에서 다시 읽습니다.</summary>
        public static async Task LoadAsync()
        {
            var dac = CreateDac();
            CodeItems = await dac.ExecuteModels<GroupCodeItem>("SELECT * FROM `BS_GroupCodeItem` ORDER BY `GroupCode`, `CodeID`", null);
            Users = await dac.ExecuteModels<UsersV2>("SELECT * FROM `BASE_Users` ORDER BY `UserID`", null);
            AppMD.ItemMasters = await dac.ExecuteModels<ItemMaster>("SELECT * FROM `MM_ItemMaster` ORDER BY `ItemCode`", null);
        }

        /// <summary>오류 로그(BASE_ErrorLog)에 한 행을 씁니다. 실패해도 예외를 던지지 않습니다.</summary>
        public static Task AppendErrorLog(Exception ex, int userId)
        {
            Console.WriteLine($"[ErrorLog] user {userId}: {ex}");
            return TryExecute("INSERT INTO `BASE_ErrorLog` (`UserID`, `Message`, `StackTrace`, `CreateDate`) VALUES (@UserID, @Message, @StackTrace, @CreateDate)",
                new Dictionary<string, object> { ["@UserID"] = userId, ["@Message"] = ex?.Message, ["@StackTrace"] = ex?.ToString(), ["@CreateDate"] = DateTime.Now });
        }

        /// <summary>이벤트 로그(BASE_EventLog)에 한 행을 씁니다. 실패해도 예외를 던지지 않습니다.</summary>
        public static Task AddEventLog(ProgramEventType type, string code, string message, int userId, AppDataService appData, string url)
        {
            return TryExecute("INSERT INTO `BASE_EventLog` (`EventType`, `EventCode`, `Message`, `UserID`, `UserName`, `Url`, `CreateDate`) "
                + "VALUES (@EventType, @EventCode, @Message, @UserID, @UserName, @Url, @CreateDate)",
                new Dictionary<string, object>
                {
                    ["@EventType"] = type.ToString(), ["@EventCode"] = code, ["@Message"] = message, ["@UserID"] = userId,
                    ["@UserName"] = appData?.LoginInfo?.UserName, ["@Url"] = url, ["@CreateDate"] = DateTime.Now
                });
        }

        private static async Task TryExecute(string sql, Dictionary<string, object> parameters)
        {
            try
            {
                await CreateDac().ExecuteNonQueryAsync(sql, parameters);
            }
            catch (Exception e)
            {
                Console.WriteLine($"[Log] {e.Message}");
            }
        }

        /// <summary>그룹 코드의 한 코드 (없으면 null).</summary>
        public static GroupCodeItem GetCodeItem(string groupCode, string codeValue, string compCode = null, string plantCode = null, bool isUse = true, bool isRemove = false)
        {
            return GetCodeItems(groupCode, compCode, plantCode, isUse, isRemove).FirstOrDefault(x => x.CodeValue == codeValue);
        }

        /// <summary>그룹 코드의 코드 목록. compCode/plantCode는 비어 있지 않을 때만 조건이 됩니다.</summary>
        public static List<GroupCodeItem> GetCodeItems(string groupCode, string compCode = null, string plantCode = null, bool isUse = true, bool isRemove = false)
        {
            return CodeItems.Where(x => x.GroupCode == groupCode && x.IsUse == isUse && x.IsRemove == isRemove
                && (string.IsNullOrEmpty(compCode) || x.CompCode == compCode)
                && (string.IsNullOrEmpty(plantCode) || x.PlantCode == plantCode)).ToList();
        }

        /// <summary>사용자 목록: 이름이나 로그인 아이디에 searchWord가 들어 있는 사용자 (빈 값이면 모두).</summary>
        public static List<UsersV2> GetUsers(string searchWord, string compCode = null, string plantCode = null, bool isUse = true)
        {
            return Users.Where(x => x.IsUse == isUse
                && (string.IsNullOrEmpty(searchWord) || (x.UserName ?? "").Contains(searchWord) || (x.LoginID ?? "").Contains(searchWord))
                && (string.IsNullOrEmpty(compCode) || x.CompCode == compCode)
                && (string.IsNullOrEmpty(plantCode) || x.PlantCode == plantCode)).ToList();
        }

        /// <summary>이름이 name인 필드셋의 열 정의 (FieldIndex 순).</summary>
        public static Task<List<EntityFieldDetail>> GetFields(string name)
        {
            return CreateBaseDac().ExecuteModels<EntityFieldDetail>(
                "SELECT d.* FROM `system`.`EntityFieldDetail` d JOIN `system`.`EntityFieldMaster` m ON m.`EmID` = d.`EmID` WHERE m.`Name` = @Name ORDER BY d.`FieldIndex`",
                new Dictionary<string, object> { ["@Name"] = name });
        }

        /// <summary>
        /// 기준 정보 (품목 등; LoadAsync가 채움).
        /// </summary>
        public static class AppMD
        {
            public static List<ItemMaster> ItemMasters { get; set; } = new List<ItemMaster>();

            /// <summary>사용 중이고 삭제되지 않은 품목.</summary>
            public static List<ItemMaster> GetItemMaster() => ItemMasters.Where(x => x.IsUse == true && !x.IsRemove).ToList();

            /// <summary>
            /// 그리드 콤보 편집기의 목록: "ItemMaster" → 품목, "Users" → 사용자, 그 밖 → groupCode의 공통 코드.
            /// </summary>
            public static List<object> GetEditorSource(string itemSource, object rowData, string groupCode)
            {
                return itemSource switch
                {
                    "ItemMaster" => GetItemMaster().Cast<object>().ToList(),
                    "Users" => GetUsers("").Cast<object>().ToList(),
                    _ => GetCodeItems(groupCode).Cast<object>().ToList(),
                };
            }
        }
    }

    public static class AppCommonExtensions
    {
        /// <summary>오류 로그에 씁니다 (userId가 없으면 -1).</summary>
        public static Task AppendErrorLog(this Exception ex, int? userId) => AppCommon.AppendErrorLog(ex, userId ?? -1);
    }
}
