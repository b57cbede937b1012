using Microsoft.AspNetCore.Components;
using JalveTec.Common.Services;
using JalveTec.Models;
using JalveTec.Services;

namespace JalveTec.RxComponents;

/// <summary>
/// BaseApp는 애플리케이션의 기본 클래스로, 컴포넌트 초기화 및 레이아웃 설정을 관리합니다.
/// </summary>
public class BaseApp : LayoutComponentBase
{
    /// <summary>
    /// Injected but not read in this class; layouts set through SetLayout decide what to do with
    /// the value.
    /// </summary>
    [Inject] private AppDataService AppDataSvc { get; set; } = default;
    [Inject] private CommonJSRuntime JS { get; set; } = default;
    
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        base.BuildRenderTree(__builder);
    }

    /// <summary>
    /// Empty hook; derived app shells override it to switch the active layout.
    /// </summary>
    public virtual void SetLayout(AppLayoutType layout)
    {
    }
}
