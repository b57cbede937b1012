/*
 * Checks, when a page starts, whether the logged-in user may open the page's menu, then writes an
 * access event log entry and, when access is denied, sends the browser to /403. OnInitialized
 * starts AccessEvent without awaiting it. AccessEvent either runs USP_AUTH_CHECK_V2 through Dac
 * with the user ID and MenuCode, or, when OnBasePageChecking has a handler, lets the page decide
 * through AuthArgs.IsAuth. The first returned AuthData row becomes AuthDataItem. The menu and
 * parent-menu rows are then read only to build the log text and the ContentURI.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using RxMES.Core.Model.Base;
using Telerik.Blazor.Components;
using JalveTec.Common.AppCommon;
using JalveTec.Services;
using RxMES.Core.V2;
using System.Linq;
using System.Security.Claims;
using Elvavo.RxControls.Data.Entity;
using Elvavo.RxEntityFramework;
using Elvavo.RxEntityFramework.DbDac;

namespace JalveTec.RxComponents.Component
{
    
    public class BasePageProcess: BaseComponent
    {

        [CascadingParameter] public BaseApp _App { get; set; }

        /// <summary>
        /// Passed to the stored procedure with its quotes escaped; null is sent as an empty string.
        /// It is also used as the fallback menu key when no rights row comes back.
        /// </summary>
        [Parameter] public string MenuCode { get; set; }
        
        [Parameter] public bool AuthCheck { get; set; }
        
        [Parameter] public string AuthTargetUrl { get; set; }

        /// <summary>
        /// When a handler is bound, it replaces the stored-procedure check entirely. The handler
        /// gets AuthArgs with only UserID filled and must set IsAuth, which stays false otherwise.
        /// </summary>
        [Parameter] public EventCallback<AuthArgs> OnBasePageChecking { get; set; }

        [Parameter] public string Title { get; set; }

        /// <summary>
        /// Replaced by AccessEvent with the first rights row, or with a new AuthData carrying only
        /// MenuCode when there is none.
        /// </summary>
        [Parameter] public AuthData AuthDataItem { get; set; } = new();

        /// <summary>
        /// Created per component instance; its concrete type decides between the MySQL CALL syntax
        /// and the EXEC syntax below.
        /// </summary>
        private BaseDac Dac { get; set; } = AppCommon.CreateBaseDac();
        
        /// <summary>
        /// Holds every row from the stored procedure; it stays empty on the OnBasePageChecking
        /// path.
        /// </summary>
        public List<AuthData> AuthDataItemsSources { get; set; } = new List<AuthData>();

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // A parent can bind null explicitly, which overrides the property initializer.
            if (AuthDataItem == null)
            {
                AuthDataItem = new AuthData();
            }

            // Not awaited, so OnInitialized returns as soon as AccessEvent first waits on real
            // work, such as the query or the handler.
            AccessEvent();

        }
        
        protected override async Task OnBaseAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await Task.Delay(0);
            }
            
        }
        
        [Inject] private AuthenticationStateProvider GetAuthenticationStateAsync { get; set; } = null!;
        [Inject] private AppDataService AppDataSvc { get; set; } = null!;
        
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;

        [Inject] private BlazorDownloadFile.IBlazorDownloadFileService DownFileService { get; set; } = null!;
        
        [Inject]
        private NavigationManager NavManager { get; set; } = null!;

        [Inject]
        private JalveTec.Common.Services.CommonJSRuntime JS { get; set; } = null!;

        [Inject]
        private _keenthemes.IKTTheme KTTheme { get; set; } = null!;
        /// <summary>
        /// Runs only when LoginInfo is set and UserID is above -1; otherwise nothing is checked,
        /// logged or redirected. An exception is written to the console, and a user not yet let in
        /// is sent to /403.
        /// </summary>
        public async void AccessEvent()
        {
            // Stays false unless a rights row or the handler grants access. The catch block reads
            // it to decide whether to redirect.
            bool is_auth = false;

            try
            {
                
                await Task.Delay(0);

                UsersV2 userinfo = AppDataSvc.LoginInfo;

                // A null LoginInfo or a UserID of -1 or lower skips the check, the log and the
                // redirect.
                if (userinfo != null && userinfo.UserID > -1)
                {
                    if (!OnBasePageChecking.HasDelegate)
                    {
                        Console.WriteLine(($"USP_AUTH_CHECK_V2 {userinfo?.UserID}, '{MenuCode}' "));

                        // Doubles single quotes so the code stays inside the SQL string literal,
                        // for example O'Neil becomes 'O''Neil'.
                        string menuCode = (MenuCode ?? string.Empty).Replace("'", "''");

                        // MySQL treats a backslash as an escape in string literals, so backslashes
                        // are doubled as well (A\B is sent as A\\B). The procedure is called with
                        // two extra NULL arguments.
                        if (Dac is Elvavo.RxEntityFramework.DbDac.MySqlDac)
                        {
                            Dac.CommandText = $"CALL USP_AUTH_CHECK_V2 ({userinfo?.UserID}, '{menuCode.Replace("\\", "\\\\")}', NULL, NULL)";
                        }
                        else
                        {
                            Dac.CommandText = $"EXEC USP_AUTH_CHECK_V2 {userinfo?.UserID}, '{menuCode}'";
                        }

                        
                        
                        // Any returned row counts as access; the row contents are not checked for
                        // that.
                        AuthDataItemsSources = (await Dac.ExecuteModels<AuthData>());


                        if (AuthDataItemsSources.Count != 0)
                        {
                            is_auth = true;
                        }


                    }
                    else
                    {
                        AuthArgs args = new AuthArgs
                        {
                            UserID = userinfo.UserID
                        };

                        await OnBasePageChecking.InvokeAsync(args);

                        is_auth = args.IsAuth;
                    }

                    // No row (no right, or OnBasePageChecking handled the check) falls back to the
                    // page's MenuCode, so the log and the redirect below still run.
                    AuthDataItem = AuthDataItemsSources.FirstOrDefault() ?? new AuthData { MenuCode = MenuCode };
                    
                    // The ?? fallback above guarantees this is non-null.
                    if (AuthDataItem != null)
                    {
                        // A missing menu or parent menu row (a top-level menu has no parent) leaves
                        // its name empty in the log; the log and the redirect still happen.
                        var programMenuItem = await
                            MesCoreDB.DB_BASE_ProgramMenu.SetFilter2(x => x.MenuCode, FilterTypes.Equal,
                                AuthDataItem.MenuCode, Dac).FirstOrDefaultAsync(Dac);
                        
                        // When the menu row is missing, its MenuParentCode is null, and this
                        // lookup filters on null.
                        var programParentMenuItem = await
                            MesCoreDB.DB_BASE_ProgramMenu.SetFilter2(x => x.MenuCode, FilterTypes.Equal,
                                programMenuItem?.MenuParentCode, Dac).FirstOrDefaultAsync(Dac);
                        // 행이 없어 MenuCode만 채운 경우 로그에 쓸 메뉴 이름은 메뉴 표에서
                        AuthDataItem.MenuName ??= programMenuItem?.MenuName;
                        
                        // A denial logs as Fail with no URI. A grant logs as MenuAccess with the
                        // menu's ContentURI.
                        if (!is_auth)
                        {
                            // 접근 로그
                            AppCommon.AddEventLog(ProgramEventType.Fail, "Fail", programParentMenuItem?.MenuName + " > "+AuthDataItem.MenuName +" 메뉴 조회권한 없음으로 접속 실패.",
                                userinfo.UserID, AppDataSvc, null);
                            NavManager.NavigateTo($"/403",false);
                        }
                        else
                        {
                            
                            // 접근 로그
                            AppCommon.AddEventLog(ProgramEventType.MenuAccess, @"MenuAccess", $"{AppDataSvc.LoginInfo.UserName}님께서 {programParentMenuItem?.MenuName} > "+AuthDataItem.MenuName+" 화면을 조회하였습니다.",
                                userinfo.UserID, AppDataSvc, programMenuItem?.ContentURI);

                        }
                    }
                    
                }


            }
            catch (Exception ex)
            {
                // Only the exception message is written.
                Console.WriteLine("AccessEvent {0}",ex.Message);
                // 확인하지 못한 접근은 막는다 (미리 렌더링 중 NavigateTo가 던지는 NavigationException은 빼고)
                if (!is_auth && ex is not NavigationException) NavManager.NavigateTo($"/403",false);
            }
        }
        
        

        public class AuthArgs
        {
            public int UserID { get; set; }
            public string ContentURI { get; set; }
            public string Remark { get; set; }
            public bool IsAuth { get; set; }
        }
        /// <summary>
        /// The shape of each row that ExecuteModels reads from USP_AUTH_CHECK_V2. It is also the
        /// type of AuthDataItem that pages bind to.
        /// </summary>
        public class AuthData
        {
            public int RoleID { get; set; }
            public string RoleName { get; set; }
            public string Remark { get; set; }
            public string ContentURI { get; set; }
            
            public string MenuParentCode { get; set; }
            
            public string MenuCode { get; set; }
            
            public string MenuName { get; set; }
            
            public bool IsAdd { get; set; }
            
            public bool IsEdit { get; set; }
            
            public bool IsSave { get; set; }
           
            public bool IsRemove { get; set; }
            
            
         
        }
        
        
    }
}
