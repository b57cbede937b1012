/*
 * Page base that builds on BaseComponent's lifecycle and receives the app and main layout as
 * cascading parameters, so a page can call layout members such as dialogs and toasts. After its
 * first non-prerender render, it raises OnRendered with itself as the argument, giving the parent
 * a reference to the page instance. The tab selection and removal hooks are virtual no-ops for
 * subclasses to override.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using System;
using System.Threading.Tasks;
using JalveTec.Common.AppCommon;
using JalveTec.Common.Services;
using JalveTec.Models;
using JalveTec.Services;

namespace JalveTec.RxComponents;

/// <summary>
/// Ascent 프레임웍의 페이지 클래스 
/// </summary>
public class BasePage : BaseComponent
{
    [CascadingParameter] public BaseApp _App { get; set; }
    [Inject] private AuthenticationStateProvider GetAuthenticationStateAsync { get; set; } = default;
    [Inject] private AppDataService AppDataSvc { get; set; } = default;
    [Inject] private NavigationManager NavigationManager { get; set; } = default;
    [Inject] private CommonJSRuntime JS { get; set; } = default;
    [Parameter] public EventCallback<object> OnRendered { get; set; }
    /// <summary>
    /// 레이아웃에 접근할 때 사용
    /// </summary>
    [CascadingParameter]
    public BaseLayout BaseMainLayout { get; set; }

    /// <summary>
    /// 화면 렌더링 
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        base.BuildRenderTree(__builder);
    }

    protected override async Task OnBaseAfterRenderAsync(bool firstRender)
    {
        await base.OnBaseAfterRenderAsync(firstRender);

        // BaseComponent calls this hook only when its prerender check is false, so OnRendered
        // fires on the interactive first render and not during prerendering.
        if (firstRender)
        {
            // HasDelegate skips the call when no parent supplied a callback.
            if (OnRendered.HasDelegate)
            {
                await OnRendered.InvokeAsync(this);
            }
        }
    }

    /// <summary>
    /// 화면 초기화 
    /// </summary>
    public async void AccessEvent()
    {
        // Awaits a completed delay, so the method returns without doing any work.
        await Task.Delay(0);
    }
    /// <summary>
    /// 탭 페이지가 선택되었을 때
    /// </summary>
    public virtual void OnTabSelected()
    {

    }

    public virtual void OnTabUnSelected()
    {

    }

    /// <summary>
    /// 탭 페이지가 삭제될 때
    /// </summary>
    public virtual void OnTabRemoved()
    {

    }
}
