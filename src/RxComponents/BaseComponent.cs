using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;
using JalveTec.Common.AppCommon;
using JalveTec.Common.Services;
using JalveTec.Models;
using JalveTec.Services;

namespace JalveTec.RxComponents;

/// <summary>
/// BaseComponent는 Blazor 컴포넌트의 기본 클래스로, 공통 기능 및 생명주기 메서드를 제공합니다.
/// </summary>
public class BaseComponent : Microsoft.AspNetCore.Components.ComponentBase, IAsyncDisposable
{
    [Inject] private AppDataService AppDataSvc { get; set; } = default;
    [Inject] private CommonJSRuntime JS { get; set; } = default;
    /// <summary>
    /// 컴포넌트 렌더 트리를 구축합니다.
    /// </summary>
    /// <param name="__builder">렌더 트리 빌더</param>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        base.BuildRenderTree(__builder);
    }
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    [Inject]
    protected CircuitHandler CircuitHandler { get; set; }
    [Inject]
    private IHttpContextAccessor HttpContextAccessor { get; set; }

    private CommonCircuitHandler _commonCircuitHandler;

    /// <summary>
    /// Guards the first-render signal so the completion source is resolved at most once.
    /// </summary>
    private bool _isClientSideFirstRenderComplete = false;
    /// <summary>
    /// Completed on the first client render and cancelled on dispose, so waiters never hang after
    /// the component goes away.
    /// </summary>
    private TaskCompletionSource<bool> _clientSideFirstRenderTcs = new TaskCompletionSource<bool>();
    private bool _isPreRendering = true;

    /// <summary>
    /// 컴포넌트가 초기화될 때 호출됩니다.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        // On a browser refresh the component is first prerendered on the server and then rendered
        // again live, so the init hook runs only in the live pass.
        if (GetIsPrerendering() == false)
        {
            // F5 실행하면 사전 렌더링 된 후 실제로 랜더링 되기 때문에, Prerender 여부에 따라 분기 처리함.            
            await OnBaseInitializedAsync();
        }

        // Stays null when the registered circuit handler is not a CommonCircuitHandler.
        _commonCircuitHandler = CircuitHandler as CommonCircuitHandler;
    }

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
        await OnBaseParametersSetAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        if (firstRender)
        {
            if (!_isClientSideFirstRenderComplete)
            {
                _isClientSideFirstRenderComplete = true;
                // Set before the hook runs, so code inside OnClientSideFirstRenderAsync that
                // awaits WaitForClientSideFirstRenderAsync does not deadlock.
                _clientSideFirstRenderTcs.SetResult(true);
                await OnClientSideFirstRenderAsync();
            }
        }


        // Skipped while prerendering, because JS interop is not available until the live circuit
        // renders.
        if (GetIsPrerendering() == false)
        {
            // F5 실행하면 사전 렌더링 된 후 실제로 랜더링 되기 때문에, Prerender 여부에 따라 분기 처리함.  
            await OnBaseAfterRenderAsync(firstRender);
        }
    }

    protected virtual Task OnBaseInitializedAsync() => Task.CompletedTask;

    protected virtual Task OnBaseParametersSetAsync() => Task.CompletedTask;

    protected virtual Task OnBaseAfterRenderAsync(bool firstRender) => Task.CompletedTask;

    protected virtual Task OnClientSideFirstRenderAsync() => Task.CompletedTask;

    /// <summary>
    /// 클라이언트 첫 렌더링 완료를 기다립니다.
    /// </summary>
    public async Task WaitForClientSideFirstRenderAsync()
    {
        // Returns at once after the first render; otherwise waits, and throws
        // TaskCanceledException if the component is disposed first.
        if (_isClientSideFirstRenderComplete == false)
        {
            await _clientSideFirstRenderTcs.Task;
        }
    }

    /// <summary>
    /// 컴포넌트를 비동기적으로 정리합니다.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // TrySetCanceled does nothing when the source already completed, so disposing after the
        // first render is harmless.
        _clientSideFirstRenderTcs.TrySetCanceled();
        // The async hook runs before the sync one; derived classes rely on this order.
        await OnBaseDisposeAsync();
        OnBaseDispose();
        // Blazor calls only DisposeAsync on a component that has it, so a derived IDisposable's Dispose runs here.
        (this as IDisposable)?.Dispose();
    }

    /// <summary>
    /// 컴포넌트 정리 시 자식 컴포넌트에서 구현될 메서드입니다.
    /// </summary>
    protected virtual void OnBaseDispose()
    {
    }

    /// <summary>
    /// 비동기 정리 작업 시 자식 컴포넌트에서 구현될 메서드입니다.
    /// </summary>
    protected virtual ValueTask OnBaseDisposeAsync()
    {
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// JS 파일을 로드합니다.
    /// </summary>
    /// <param name="path">JS 파일 경로</param>
    public async Task<bool> LoadScript(string path)
    {
        try
        {
            return await JS.InvokeAsync<bool>("loadScript", path);
        }
        catch (Exception ex)
        {
            // Script load failures are logged with the user id and reported as false instead of
            // thrown.
            AppCommon.AppendErrorLog(ex, GetUserId());
        }

        return false;
    }

    /// <summary>
    /// 세션정보 불러오기
    /// </summary> 
    public int GetUserId()
    {
        if (AppDataSvc != null)
        {
            // Throws if LoginInfo is null; -1 is returned only when the service was not injected.
            return AppDataSvc.LoginInfo.UserID;
        }
        return -1;
    }

    public RxMES.Core.Model.Base.UsersV2 GetUserInfo()
    {
        if (AppDataSvc != null)
        {
            return AppDataSvc.LoginInfo;
        }
        // Returns an empty user object instead of null so callers can read fields without checks.
        return new RxMES.Core.Model.Base.UsersV2();
    }

    /// <summary>
    /// 사전 렌더링 확인 
    /// </summary>
    private bool GetIsPrerendering()
    {
        try
        {
            // HttpContext is present only during the HTTP request that prerenders; over a live
            // circuit it is usually null, which counts as not prerendering.
            var request = HttpContextAccessor.HttpContext;
            // A request whose Accept header contains text/html is treated as the prerender page
            // request.
            return request == null ? false : request.Request.Headers["Accept"].ToString().Contains("text/html");
        }
        catch (Exception)
        {
        }
        // Any failure reading the request is treated as live rendering.
        return false;
    }
}
