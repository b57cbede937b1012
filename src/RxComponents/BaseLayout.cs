/*
 * Defines the layout surface that pages reach through the cascading BaseLayout parameter: dialogs,
 * toasts, busy indicators, breadcrumbs, tab and menu handling, grid popups and logout. Every
 * method except NewWindow is a virtual placeholder that completes immediately or returns null or
 * Unknown, so a derived layout supplies the behaviour. NewWindow is the only member that does work
 * here, going through the injected JS runtime with the current login info. Lifecycle hooks and
 * first-render waiting are inherited from BaseLayoutComponentBase.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalveTec.Common.Services;
using JalveTec.Models;
using JalveTec.RsComponent;
using RxMES.Core.Model.System;
using JalveTec.RxComponents.Component;
using Microsoft.JSInterop;
using JalveTec.Services;

namespace JalveTec.RxComponents;

/// <summary>
/// Ascent 프레임워크의 기본 레이아웃 클래스입니다. 컨텐츠, 사이드 바, 상단 바 등의 레이아웃 요소를 제어합니다.
/// </summary>
public class BaseLayout : BaseLayoutComponentBase
{
    [Inject] private AppDataService AppDataSvc { get; set; } = default;
    [Inject] private CommonJSRuntime JS { get; set; } = default;
    /// <summary>
    /// 렌더 트리를 구축합니다.
    /// </summary>
    /// <param name="__builder">렌더 트리 빌더</param>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        base.BuildRenderTree(__builder);
    }

    public int ContentHeight { get; set; }

    public bool ShowTitle { get; set; } = true;
    public bool ShowTabPageHeader { get; set; } = true;

    public MainLayoutOptions LayoutOptions { get; set; } = new MainLayoutOptions();
    /// <summary>
    /// Starts as Fluid, whereas BaseEmptyLayout leaves this property at the enum's default value.
    /// </summary>
    public AppContentContainerType ContentContainerType { get; set; } = AppContentContainerType.Fluid;

    public RsSweetAlert SweetAlert { get; set; }
    /// <summary>
    /// This is a public delegate field, not an event, and no method in this class raises it.
    /// </summary>
    public EventHandler<int> OnResizecontent;

    public virtual Task<SweetAlertResult> Confirm(SweetAlertIcons icon, string message)
    {
        // With no derived layout, callers receive Unknown at once instead of a user's
        // confirmation.
        return Task.FromResult<SweetAlertResult>(SweetAlertResult.Unknown);
    }
    public virtual Task SwalMessage(SweetAlertIcons icon, string message, int timer, Action<SweetAlertResult> callback = null)
    {
        return Task.CompletedTask;
    }

    public virtual Task SwalMessage(SweetAlertIcons icon, string message, Action<SweetAlertResult> callback = null)
    {
        return Task.CompletedTask;
    }

    public virtual Task ShowError(Exception e)
    {
        return Task.CompletedTask;
    }

    public virtual Task ShowError(string title, string message, Exception e)
    {
        return Task.CompletedTask;
    }

    public virtual Task ShowGridSettingWnd(Type type, string id, List<EntityFieldDetail> columnsSource, long Emid = 0)
    {
        return Task.CompletedTask;
    }

    public virtual void EntityEditorOnSaved()
    {
    }

    public virtual void ShowToast(string title, string msg, RsToastType type = RsToastType.Info, DateTime? date = null, string attr = "")
    {

    }
    public virtual void ShowToast(string msg, RsToastType type = RsToastType.Info)
    {

    }

    public virtual void ShowToast2(string title, string msg, RsToastType type = RsToastType.Info, DateTime? date = null, string attr = "")
    {

    }

    /// <summary>
    /// ShowWorking and HideWorking are meant as a pair, but the defaults keep no counter or state,
    /// so call order has no effect in this class.
    /// </summary>
    public virtual void ShowWorking()
    {
    }

    public virtual void HideWorking()
    {
    }


    public virtual Task ShowInfoCustomer(string custcode)
    {
        return Task.CompletedTask;
    }

    public virtual void SetBreadcrumbItem(string title, string str)
    {

    }

    public virtual void SetBreadcrumbItem(string title, List<string> breads)
    {

    }

    public virtual void ShowMessage(string title, string message)
    {
    }
    public virtual void ShowMessage(string message)
    {

    }

    /// <summary>
    /// 메뉴 아이템 선택시 Tab 페이지 추가 
    /// </summary>        
    public async virtual Task AddTabFromMenuItem(MenuModel menu)
    {
        // Awaits a completed task, so the method finishes synchronously without adding anything.
        await Task.CompletedTask;
    }

    /// <summary>
    /// The blank line after the attribute does not detach it, so JavaScript still reaches the
    /// method below as "resizeContent". Here it returns Task, unlike the async void version in
    /// BaseEmptyLayout.
    /// </summary>
    [JSInvokable("resizeContent")]

    public virtual Task JS_ResizeContent(int clientHeight)
    {
        return Task.CompletedTask;
    }


    public virtual void Refresh()
    {
    }

    public virtual void ShowLabelPrint(string rptName = null, string query = null, string routeName = "LabelPrint2", bool isItemOption = false, bool IsShow = true)
    {
    }

    public virtual void ShowMenuTilte()
    {
    }

    public virtual Task<RxGridPopupState> RxGridItemSarch(RxGridPopupType type, string[] args, List<string> filterItemTypes)
    {
        // A null state means no popup result, so callers of the default must handle null.
        return Task.FromResult((RxGridPopupState)null);
    }

    /// <summary>
    /// Cannot be overridden. It asks CommonJSRuntime.TryInvokeVoidAsync to call the browser's open
    /// function with the url and "_blank", which targets a new tab or window, and also hands the
    /// current LoginInfo to that wrapper.
    /// </summary>
    public async Task NewWindow(string url)
    {
        await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "open", url, "_blank", AppDataSvc.LoginInfo);
    }

    public virtual Task AddSingleMenuItem(MenuModel model)
    {
        return Task.CompletedTask;
    }

    public virtual MenuModel GetCurrentMenuModel()
    {
        // Null stands for "no current menu", and the default always reports that.
        return null;
    }

    public virtual void AppMenuDataBind(JalvetecApps app)
    {

    }

    /// <summary>
    /// addlog defaults to true, but the base implementation ignores it and does nothing.
    /// </summary>
    public virtual Task Logout(bool addlog = true)
    {
        return Task.CompletedTask;
    }
}
