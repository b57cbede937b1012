/*
 * Gives layouts a base whose dialog, toast, breadcrumb, grid-setting, customer-info and print
 * members are virtual no-ops, so pages can call the same layout surface whether or not a derived
 * layout fills it in. Lifecycle hooks and client first-render waiting come from
 * BaseLayoutComponentBase. This class adds layout state properties and default bodies.
 * Task-returning members finish at once, and Confirm yields SweetAlertResult.Unknown rather than a
 * user answer unless a subclass overrides it.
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
using JalveTec.Services;
using JalveTec.Common.AppCommon;
using Microsoft.JSInterop;

namespace JalveTec.RxComponents;

/// <summary>
/// BaseEmptyLayout은 Ascent 프레임웍의 더미 레이아웃 기본 클래스입니다.
/// </summary>
public class BaseEmptyLayout : BaseLayoutComponentBase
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
    public MainLayoutOptions LayoutOptions { get; set; } = new MainLayoutOptions();
    /// <summary>
    /// Has no initializer, so it starts at the enum's default value, unlike BaseLayout, which
    /// starts at Fluid.
    /// </summary>
    public AppContentContainerType ContentContainerType { get; set; }    
    public RsSweetAlert SweetAlert { get; set; }
    /// <summary>
    /// This is a public delegate field rather than an event, so any holder can assign or clear it.
    /// Nothing in this class invokes it.
    /// </summary>
    public EventHandler<int> OnResizecontent;
   
    public virtual Task<SweetAlertResult> Confirm(SweetAlertIcons icon, string message)
    {
        // Returns an already completed task carrying Unknown, so an awaiting caller continues
        // immediately without any dialog having been shown.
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

    /// <summary>
    /// Being async void, callers cannot await it. The default body awaits an already completed
    /// delay, so it returns synchronously without doing anything.
    /// </summary>
    public virtual async void ShowGridSettingWnd(Type type, string id, List<EntityFieldDetail> columnsSource, long Emid = 0)
    {
        await Task.Delay(0);
    }

    public virtual void EntityEditorOnSaved()
    {
    }

    public virtual void ShowToast(string title, string msg, RsToastType type = RsToastType.Info, DateTime? date = null)
    {

    }
    public virtual void ShowToast(string msg, RsToastType type = RsToastType.Info)
    {

    }

    public virtual void ShowToast2(string title, string msg, RsToastType type = RsToastType.Info, DateTime? date = null)
    {

    }

    public virtual async void ShowInfoCustomer(string custcode)
    {
        await Task.Delay(0);
    }
    public virtual void SetBreadcrumbItem(string title, string str)
    {

    }

    public virtual void ShowMessage(string title, string message)
    {

    }
    /// <summary>
    /// JavaScript calls this as "resizeContent" through a DotNetObjectReference to this instance,
    /// passing the client height. The default ignores the height and leaves ContentHeight and
    /// OnResizecontent untouched.
    /// </summary>
    [JSInvokable("resizeContent")]
    public virtual async void JS_ResizeContent(int clientHeight)
    {
        await Task.Delay(0);
    }

    public virtual void Refresh()
    {
    }

    /// <summary>
    /// The defaults route to "LabelPrint2" with item options off and display on. The base body
    /// ignores every argument.
    /// </summary>
    public virtual void ShowLabelPrint(string rptName = null, string query = null, string routeName = "LabelPrint2", bool isItemOption = false, bool IsShow = true)
    {
    }
}
