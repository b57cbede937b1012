/*
 * Gives layouts a lifecycle pattern in which Blazor's OnInitializedAsync, OnParametersSetAsync and
 * OnAfterRenderAsync each call base first and then a virtual OnBase hook, so subclasses extend
 * behaviour without overriding the framework methods. The first after-render completes a
 * TaskCompletionSource that WaitForClientSideFirstRenderAsync awaits, letting other code wait
 * until the browser side has rendered and JS interop can run. DisposeAsync cancels that source so
 * waiters do not hang. Unlike BaseComponent, the init and after-render hooks here run with no
 * prerender check.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;
using JalveTec.Common.AppCommon;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.Services;

namespace JalveTec.RxComponents;

/// <summary>
/// 레이아웃 컴포넌트 기본 클래스
/// </summary>
public class BaseLayoutComponentBase : LayoutComponentBase, IAsyncDisposable
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        base.BuildRenderTree(__builder);
    }

    [Inject]
    private NavigationManager NavigationManager { get; set; }
    [Inject]
    private CircuitHandler circuitHandler { get; set; }
    [Inject] private AppDataService AppDataSvc { get; set; } = default;
    [Inject] private CommonJSRuntime JS { get; set; } = default;
    [Inject] private CommonJSRuntime _JS { get; set; }

    /// <summary>
    /// 초기화
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        await OnBaseInitializedAsync();
    }

    private async Task<string> GetOrCreateSessionIdAsync()
    {
        // This is a direct cast, so the registered CircuitHandler must be a CommonCircuitHandler
        // or it throws InvalidCastException.
        var commonCircuitHandler = (CommonCircuitHandler)circuitHandler;
        var sessionId = string.Empty;

        // JS interop needs a live circuit, so while disconnected the method skips localStorage and
        // returns the empty string.
        if (commonCircuitHandler.IsConnected && string.IsNullOrEmpty(sessionId))
        {

            // localStorage에 저장된 세션 ID 가져오기
            sessionId = await this._JS.InvokeAsync<string>("localStorage.getItem", "GlobalSessionId");

            // 세션 ID가 없으면 새로 생성
            if (string.IsNullOrEmpty(sessionId))
            {
                // The id is stored under a fixed localStorage key, so later calls in the same
                // browser origin read back this value instead of creating a new one.
                sessionId = Guid.NewGuid().ToString();
                await _JS.InvokeVoidAsync("localStorage.setItem", "GlobalSessionId", sessionId);
            }


        }

        return sessionId;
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
            // This guard keeps SetResult from running a second time, which would throw
            // InvalidOperationException.
            if (!_isClientSideFirstRenderComplete)
            {
                _isClientSideFirstRenderComplete = true;
                // The source is completed before the hook runs, so waiters are released even if
                // OnClientSideFirstRenderAsync throws or takes long.
                _clientSideFirstRenderTcs.SetResult(true);
                await OnClientSideFirstRenderAsync();
            }
        }

        // Runs on every render, first or not, with no prerendering check.
        await OnBaseAfterRenderAsync(firstRender);
    }

    protected virtual Task OnBaseInitializedAsync() => Task.CompletedTask;

    protected virtual Task OnBaseParametersSetAsync() => Task.CompletedTask;

    protected virtual Task OnBaseAfterRenderAsync(bool firstRender) => Task.CompletedTask;

    protected virtual Task OnClientSideFirstRenderAsync() => Task.CompletedTask;

    public async Task WaitForClientSideFirstRenderAsync()
    {
        if (_isClientSideFirstRenderComplete == false)
        {
            await _clientSideFirstRenderTcs.Task;
        }
    }

    private bool _isClientSideFirstRenderComplete = false;
    /// <summary>
    /// Completed once in OnAfterRenderAsync and cancelled in DisposeAsync.
    /// </summary>
    private TaskCompletionSource<bool> _clientSideFirstRenderTcs = new TaskCompletionSource<bool>();
    private bool _isPreRendering = true;

    public async ValueTask DisposeAsync()
    {
        // Does nothing if the source has already completed. Otherwise pending
        // WaitForClientSideFirstRenderAsync callers get a TaskCanceledException.
        _clientSideFirstRenderTcs.TrySetCanceled();
        // The asynchronous cleanup hook runs before the synchronous one.
        await OnBaseDisposeAsync();
        OnBaseDispose();
    }

    protected virtual void OnBaseDispose()
    {
    }

    protected virtual ValueTask OnBaseDisposeAsync()
    {
        return ValueTask.CompletedTask;
    }

}
