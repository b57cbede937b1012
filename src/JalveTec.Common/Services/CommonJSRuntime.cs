/*
 * Wraps the injected IJSRuntime with two kinds of call. The plain pass-throughs let exceptions
 * such as JSException reach the caller. The Try variants catch any exception, write it through
 * AppCommon.AppendErrorLog and return normally. The overloads without a user pass a null UsersV2,
 * which is logged as user id -1.
 */
using System;
using System.Threading.Tasks;
using Microsoft.JSInterop;
using RxMES.Core.Model.Base;

namespace JalveTec.Common.Services
{
    /// <summary>
    /// IJSRuntime 래퍼. Try* 호출은 실패하면 오류 로그(AppCommon.AppendErrorLog, 사용자 아이디 포함)에 쓰고 예외를 던지지 않습니다
    /// (TryInvokeAsync는 default를 돌려줌).
    /// </summary>
    public class CommonJSRuntime
    {
        private readonly IJSRuntime _js;

        public CommonJSRuntime(IJSRuntime js)
        {
            _js = js;
        }

        public ValueTask<T> InvokeAsync<T>(string identifier, params object[] args) => _js.InvokeAsync<T>(identifier, args);

        public ValueTask InvokeVoidAsync(string identifier, params object[] args) => _js.InvokeVoidAsync(identifier, args);

        /// <summary>
        /// Casting null to UsersV2 makes this call bind to the user overload below instead of back
        /// to this params method.
        /// </summary>
        public Task TryInvokeVoidAsync(string identifier, params object[] args) => TryInvokeVoidAsync((UsersV2)null, identifier, args);

        public async Task TryInvokeVoidAsync(UsersV2 loginInfo, string identifier, params object[] args)
        {
            try
            {
                await _js.InvokeVoidAsync(identifier, args);
            }
            catch (Exception ex)
            {
                await AppCommon.AppCommon.AppendErrorLog(ex, loginInfo?.UserID ?? -1);
            }
        }

        public Task<T> TryInvokeAsync<T>(string identifier, params object[] args) => TryInvokeAsync<T>((UsersV2)null, identifier, args);

        public async Task<T> TryInvokeAsync<T>(UsersV2 loginInfo, string identifier, params object[] args)
        {
            try
            {
                return await _js.InvokeAsync<T>(identifier, args);
            }
            catch (Exception ex)
            {
                await AppCommon.AppCommon.AppendErrorLog(ex, loginInfo?.UserID ?? -1);
                // A failed call yields default(T), such as null for reference types or 0 for int.
                // Callers therefore cannot tell a failure from a script result that equals the
                // default.
                return default;
            }
        }
    }
}
