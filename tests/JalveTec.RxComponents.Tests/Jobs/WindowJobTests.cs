/*
 * Tests the window-like components: modal, drawers, a plain window, a popover, a toast, a sweet
 * alert, and RsWindow inside MainLayout. Most of them forward show and hide to JavaScript, so
 * assertions read the recorded interop calls, whose entries are argument lists, and the callbacks
 * JavaScript would make, JS_ClientOnScan and Js_OnClosed, are called directly. Event callbacks
 * append to a list so that both the order and the number of raised events are checked. RsWindow
 * asks the layout's RsSweetAlert before closing, which is why J31 renders it inside MainLayout and
 * answers the alert through that component.
 */
using Bunit;
using JalveTec.RsComponent;
using JalveTec.RxComponents.C2024_01;
using JalveTec.RxComponents.Component;
using Microsoft.AspNetCore.Components;
using JalveTec.RxControls.Components.Layout;
using Xunit;

namespace JalveTec.RxComponents.Tests.Jobs;

public class WindowJobTests
{
    /// <summary>
    /// The modal initializes itself and its scanner, awaits OnSubmit before the save click
    /// completes, and ignores empty scans.
    /// </summary>
    [Fact]
    public async Task J29_RsModal_ShowHideSaveCancelAndScan()
    {
        using var ctx = new RxTestContext();
        var events = new List<string>();
        // Holding OnSubmit open on this source lets the test see whether the save click waits for
        // the handler.
        var saving = new TaskCompletionSource();
        var cut = ctx.Render<RsModal>(p => p
            .Add(x => x.ID, "md1").Add(x => x.Title, "품목 등록").Add(x => x.IsShowFooter, true).Add(x => x.IsScannerMode, true)
            .Add(x => x.OnSubmit, EventCallback.Factory.Create<bool>(this, async () => { await saving.Task; events.Add("submit"); }))
            .Add(x => x.OnClose, EventCallback.Factory.Create(this, () => events.Add("close")))
            .Add(x => x.OnBarcodeScan, EventCallback.Factory.Create<string>(this, s => events.Add("scan " + s)))
            .AddChildContent("<p>내용</p>"));
        // The JavaScript name is modalnit as written; it runs once with the modal ID.
        Assert.Equal("md1", ctx.JsCalls("AppCommon.modalnit").Single()[0]);
        // The second scanboxInit argument is skipped; the others must be the ID and the callback
        // name onscan.
        Assert.Equal(["md1", "onscan"], ctx.JsCalls("AppCommon.scanboxInit").Single().Where((_, i) => i != 1));
        Assert.Equal("품목 등록", cut.Find("h5.modal-title").TextContent);

        await cut.InvokeAsync(cut.Instance.ShowModal);
        // 저장 버튼은 OnSubmit 처리기가 끝날 때까지 기다린다
        var save = cut.Find(".modal-footer:not(.d-none) button.btn-primary").ClickAsync(new());
        // The click is still pending while OnSubmit waits, so the save button awaits its handler.
        Assert.False(save.IsCompleted);
        saving.SetResult();
        await save;
        // The light footer button is cancel, which raises OnClose.
        await cut.Find(".modal-footer:not(.d-none) button.btn-light").ClickAsync(new());
        await cut.Instance.JS_ClientOnScan("LOT-7");
        // An empty scan raises nothing, so events holds only the LOT-7 scan.
        await cut.Instance.JS_ClientOnScan("");

        Assert.Equal(["submit", "close", "scan LOT-7"], events);
        // Only ShowModal and the cancel button reach showModal; the save click does not hide the
        // modal.
        Assert.Equal([["md1", "show"], ["md1", "hide"]], ctx.JsCalls("AppCommon.showModal"));
    }

    /// <summary>
    /// Show, Toggle and the toolbar X each make one JavaScript call, and the X also reports
    /// USER-CLOSE through OnClose.
    /// </summary>
    [Fact]
    public async Task J30_RsDrawer_ShowHideToggleAndTheXRaisesUserClose()
    {
        using var ctx = new RxTestContext();
        string closed = null;
        var cut = ctx.Render<RsDrawer>(p => p.Add(x => x.ID, "dr1").Add(x => x.Title, "상세")
            .Add(x => x.OnClose, EventCallback.Factory.Create<string>(this, s => closed = s)));

        await cut.InvokeAsync(cut.Instance.Show);
        await cut.InvokeAsync(cut.Instance.Toggle);
        await cut.Find(".card-toolbar .btn").ClickAsync(new());

        Assert.Equal("USER-CLOSE", closed);
        Assert.Equal(["dr1", "show"], ctx.JsCalls("AppCommon.showDrawer").Single());
        Assert.Equal(["dr1", "toggle"], ctx.JsCalls("AppCommon.toggleDrawer").Single());
        Assert.Equal(["dr1", "hide"], ctx.JsCalls("AppCommon.hideDrawer").Single());
        // drawerInit runs after the first render, so the test polls for it.
        await RxTestContext.Until(() => ctx.JsCalls("AppCommon.drawerInit").Count > 0);
        Assert.Equal("dr1", ctx.JsCalls("AppCommon.drawerInit").Single()[0]);
    }

    /// <summary>
    /// The window is centred once at render but hidden with d-none until Open; Esc closes it, and
    /// each change of size is sent to JavaScript.
    /// </summary>
    [Fact]
    public async Task J32_RwWindow_OpensCentredClosesOnEscAndResizes()
    {
        using var ctx = new RxTestContext();
        var events = new List<string>();
        var cut = ctx.Render<RwWindow>(p => p.Add(x => x.Title, "창").Add(x => x.Width, 400).Add(x => x.Height, 300)
            .Add(x => x.OnOpen, EventCallback.Factory.Create<string>(this, id => events.Add("open " + id)))
            .Add(x => x.OnClose, EventCallback.Factory.Create<string>(this, id => events.Add("close " + id)))
            .AddChildContent("<p>본문</p>"));
        // The element id is generated by the component, so it is read from the markup and used in
        // every later check.
        var id = cut.Find(".rw-window").Id;
        Assert.Equal(id, ctx.JsCalls("centerElementById").Single()[0]);
        Assert.Contains("d-none", cut.Find(".rw-window").ClassList);

        await cut.InvokeAsync(cut.Instance.Open);
        Assert.DoesNotContain("d-none", cut.Find(".rw-window").ClassList);
        // Opening sends the Width and Height parameters, 400 and 300.
        Assert.Equal([id, 400, 300], ctx.JsCalls("rwwindowResize").Single());
        // Esc hides the window and raises OnClose with the same id passed to OnOpen.
        await cut.InvokeAsync(cut.Instance.HandleEscKey);
        Assert.Contains("d-none", cut.Find(".rw-window").ClassList);
        // A resize while closed still reaches JavaScript with the new size, 640 by 480.
        await cut.InvokeAsync(() => cut.Instance.WindowResize(640, 480));

        Assert.Equal(["open " + id, "close " + id], events);
        Assert.Equal([id, 640, 480], ctx.JsCalls("rwwindowResize").Last());
    }

    [Fact]
    public async Task J33_RxDrawer_OpensAndClosesTheSidePanel()
    {
        using var ctx = new RxTestContext();
        var states = new List<bool>();
        // Bind sets IsOpen to false and appends each value the drawer reports to states.
        var cut = ctx.Render<RxDrawer>(p => p.Add(x => x.Position, "Left")
            .Bind(x => x.IsOpen, false, states.Add).AddChildContent("메뉴"));

        // @bind-IsOpen: 부모가 바뀐 값을 다시 넘겨 그린다
        await cut.InvokeAsync(cut.Instance.OpenDrawer);
        // Passes the reported value back as a parent would, so the new class list appears.
        cut.Render(p => p.Add(x => x.IsOpen, states.Last()));
        // The class list must be exactly rx-drawer, open and the lower-cased Position, in that
        // order.
        Assert.Equal(["rx-drawer", "open", "left"], cut.Find("div").ClassList);
        await cut.InvokeAsync(cut.Instance.CloseDrawer);
        cut.Render(p => p.Add(x => x.IsOpen, states.Last()));

        Assert.DoesNotContain("open", cut.Find("div").ClassList);
        Assert.Equal([true, false], states);

        // 바인딩 없이 참조로만 열고 닫아도 스스로 다시 그린다
        var plain = ctx.Render<RxDrawer>(p => p.AddChildContent("메뉴"));
        await plain.InvokeAsync(plain.Instance.OpenDrawer);
        Assert.Contains("open", plain.Find("div").ClassList);
        await plain.InvokeAsync(plain.Instance.CloseDrawer);
        Assert.DoesNotContain("open", plain.Find("div").ClassList);
    }

    /// <summary>
    /// The popover initializes once, and every show or hide goes through one rxpopover call.
    /// </summary>
    [Fact]
    public async Task J34_RxPopOver_TitleClickTogglesShowAndHide()
    {
        using var ctx = new RxTestContext();
        var cut = ctx.Render<RxPopOver>(p => p.Add(x => x.TitleContent, "열기").Add(x => x.ChildContent, "<b>내용</b>"));
        Assert.Single(ctx.JsCalls("rxpopover_init"));

        await cut.Find(".rx-popover-parent").ClickAsync(new());
        await cut.InvokeAsync(cut.Instance.Show);
        await cut.InvokeAsync(cut.Instance.Hide);

        var calls = ctx.JsCalls("rxpopover");
        // The title click calls rxpopover with two arguments, while Show and Hide pass a third
        // naming the action.
        Assert.Equal([2, 3, 3], calls.Select(c => c.Count));
        Assert.Equal(["show", "hide"], calls.Skip(1).Select(c => c[2]));
        Assert.Equal("내용", cut.Find(".rx-popover-content").TextContent);
    }

    /// <summary>
    /// Each toast method forwards its arguments to its own JavaScript function.
    /// </summary>
    [Fact]
    public async Task J35_RsToast_ShowsAToast()
    {
        using var ctx = new RxTestContext();
        var cut = ctx.Render<RsToast>();
        Assert.Single(cut.FindAll("#rs_docs_toast_stack_container"));

        await cut.InvokeAsync(() => cut.Instance.ShowToastMessage("저장", "저장되었습니다", RsToastType.Success, "방금"));
        await cut.InvokeAsync(() => cut.Instance.ShowToastMessage2("경고", "재고 부족", RsToastType.Warning, "1분 전", "data-x"));

        // ShowToastMessage adds an empty fifth argument; ShowToastMessage2 forwards the fifth
        // value given to it.
        Assert.Equal(["저장", "저장되었습니다", RsToastType.Success, "방금", ""], ctx.JsCalls("AppCommon.showToast").Single());
        Assert.Equal(["경고", "재고 부족", RsToastType.Warning, "1분 전", "data-x"], ctx.JsCalls("AppCommon.showToast2").Single());
    }

    /// <summary>
    /// Show only displays the alert, while ShowDialog hands the user's choice to its callback and
    /// to OnChagned.
    /// </summary>
    [Fact]
    public async Task J36_RsSweetAlert_ShowAndDialogHandTheChoiceToTheCallback()
    {
        using var ctx = new RxTestContext();
        var changed = new List<SweetAlertResult>();
        var cut = ctx.Render<RsSweetAlert>(p => p.Add(x => x.ID, "swal1")
            .Add(x => x.OnChagned, EventCallback.Factory.Create<RsSweetAlertArgs>(this, a => changed.Add(a.Result))));

        await cut.InvokeAsync(() => cut.Instance.Show("완료되었습니다", SweetAlertIcons.Success));
        await RxTestContext.Until(() => ctx.JsCalls("AppCommon.showSwal").Count > 0);
        var shown = ctx.JsCalls("AppCommon.showSwal").Single();
        // Show sends the callback name OnClose second and an option fourth whose Contents and
        // IconName come from the message and from SweetAlertIcons.Success.
        Assert.Equal(("OnClose", "완료되었습니다", "success"), (shown[1], ((RsSweetAlertOption)shown[3]).Contents, ((RsSweetAlertOption)shown[3]).IconName));

        var chosen = new TaskCompletionSource<SweetAlertResult>();
        await cut.InvokeAsync(() => cut.Instance.ShowDialog(new RsSweetAlertOption { Contents = "삭제할까요?", IsShowCancelButton = true }, 5, chosen.SetResult));
        // The third argument of the second showSwal call is the task id that identifies this
        // dialog's answer.
        var taskId = (string)ctx.JsCalls("AppCommon.showSwal")[1][2];
        // JavaScript would report the result with that task id; here it is called directly.
        await cut.InvokeAsync(() => cut.Instance.Js_OnClosed(SweetAlertResult.Confirmed, taskId));

        // The three-second limit keeps the test from hanging if the answer is never delivered.
        Assert.Equal(SweetAlertResult.Confirmed, await chosen.Task.WaitAsync(TimeSpan.FromSeconds(3)));
        Assert.Equal([SweetAlertResult.Confirmed], changed);
        await cut.InvokeAsync(cut.Instance.Hide);
        // Hide calls hideModal with the ID and "hide".
        Assert.Equal(["swal1", "hide"], ctx.JsCalls("AppCommon.hideModal").Single());
    }

    /// <summary>
    /// RsWindow renders its content only when shown, raises its button callbacks, sets its z-index
    /// through JavaScript, and closes from the X only after the layout's confirm is answered with
    /// Confirmed.
    /// </summary>
    [Fact]
    public async Task J31_RsWindow_ShowsWithButtonsZIndexAndAsksTheLayoutBeforeClosing()
    {
        using var ctx = new RxTestContext();
        var events = new List<string>();
        // The window is built inside MainLayout's Body so that it can reach the layout's alert
        // when asked to close.
        var layout = ctx.Render<MainLayout>(p => p.Add(x => x.Body, b =>
        {
            b.OpenComponent<RsWindow>(0);
            b.AddComponentParameter(1, "Title", "출하 등록");
            b.AddComponentParameter(2, "UseClosingCheck", true);
            b.AddComponentParameter(3, "ZIndex", 20000);
            b.AddComponentParameter(4, "IsShowThirdBtn", true);
            b.AddComponentParameter(5, "OnThirdTitle", "삭제");
            b.AddComponentParameter(6, "OnSave", EventCallback.Factory.Create(this, () => events.Add("save")));
            b.AddComponentParameter(7, "OnThirdBtn", EventCallback.Factory.Create(this, () => events.Add("third")));
            b.AddComponentParameter(8, "OnShow", EventCallback.Factory.Create(this, () => events.Add("show")));
            b.AddComponentParameter(9, "ChildContent", (RenderFragment)(c => c.AddMarkupContent(0, "<p id=\"body1\">본문</p>")));
            b.CloseComponent();
        }));
        var window = layout.FindComponent<RsWindow>();
        // ChildContent is not rendered before Show.
        Assert.Empty(layout.FindAll("#body1"));

        await window.InvokeAsync(window.Instance.Show);
        Assert.Equal("본문", layout.Find("#body1").TextContent);
        Assert.Contains("출하 등록", layout.Find("[role=dialog]").TextContent);
        // Buttons are found by their indicator-label text, so the save button and the third button
        // titled 삭제 are told apart.
        await layout.FindAll("[role=dialog] button").Single(x => x.QuerySelector(".indicator-label")?.TextContent == "저장").ClickAsync(new());
        await layout.FindAll("[role=dialog] button").Single(x => x.QuerySelector(".indicator-label")?.TextContent == "삭제").ClickAsync(new());
        // The three callbacks and the z-index call do not finish in a fixed order, so the test
        // waits for all of them.
        await RxTestContext.Until(() => events.Count == 3 && ctx.JsCalls("AppCommon.rswndZindex").Count > 0);
        // Order() sorts the names, so only which events were raised is checked, not their
        // sequence.
        Assert.Equal(["save", "show", "third"], events.Order());
        Assert.Equal([window.Instance.UID, 20000], ctx.JsCalls("AppCommon.rswndZindex").Single());
        // SetZIndex is called outside InvokeAsync, so the second z-index call is polled for.
        window.Instance.SetZIndex(21000);
        await RxTestContext.Until(() => ctx.JsCalls("AppCommon.rswndZindex").Count == 2);
        Assert.Equal([window.Instance.UID, 21000], ctx.JsCalls("AppCommon.rswndZindex")[1]);

        // X: 레이아웃의 Confirm 이 묻고, 고른 답대로 닫거나 둔다
        async Task CloseAnswering(SweetAlertResult answer)
        {
            // Counts the showSwal calls so far, so that the confirm asked by this close can be
            // told from earlier ones.
            var asked = ctx.JsCalls("AppCommon.showSwal").Count;
            // The click is not awaited yet: closing waits for the user's answer to the confirm.
            var close = layout.Find("[role=dialog] button[title=Close]").ClickAsync(new());
            await RxTestContext.Until(() => ctx.JsCalls("AppCommon.showSwal").Count > asked);
            var call = ctx.JsCalls("AppCommon.showSwal").Last();
            Assert.Equal("창을 닫으시겠습니까?", ((RsSweetAlertOption)call[3]).Contents);
            var alert = layout.FindComponent<RsSweetAlert>();
            // Answers through the layout's RsSweetAlert with the task id from the confirm's
            // showSwal call.
            await alert.InvokeAsync(() => alert.Instance.Js_OnClosed(answer, (string)call[2]));
            await close;
        }
        await CloseAnswering(SweetAlertResult.Dismissed);
        // Dismissed keeps the window open; Confirmed removes its dialog.
        Assert.Single(layout.FindAll("[role=dialog]"));
        await CloseAnswering(SweetAlertResult.Confirmed);
        Assert.Empty(layout.FindAll("[role=dialog]"));

        // Use* 단추들; OnShow/OnHide 처리기가 바꾼 부모 화면이 다시 그려진다
        var note = "";
        // The Body fragment reads note when it renders, so the page shows whatever the callbacks
        // last set.
        var page = ctx.Render<MainLayout>(p => p.Add(x => x.Body, b => b.AddMarkupContent(0, $"<p id=\"note\">{note}</p>")));
        // The callbacks use page.Instance as their receiver, so running them re-renders that page,
        // not the window.
        var tools = ctx.Render<RsWindow>(p => p.Add(x => x.UseMinimize, true).Add(x => x.UseMaximize, true).Add(x => x.UseClose, true)
            .Add(x => x.OnShow, EventCallback.Factory.Create(page.Instance, () => note = "shown"))
            .Add(x => x.OnHide, EventCallback.Factory.Create(page.Instance, () => note = "hidden")));
        await tools.InvokeAsync(tools.Instance.Show);
        // The title buttons appear in the order Minimize, Maximize, Close.
        Assert.Equal(["Minimize", "Maximize", "Close"], tools.FindAll("[role=dialog] button[title]").Select(b => b.GetAttribute("title")));
        // The page re-renders after the callback, so the text is retried for up to three seconds.
        page.WaitForAssertion(() => Assert.Equal("shown", page.Find("#note").TextContent), TimeSpan.FromSeconds(3));
        await tools.InvokeAsync(tools.Instance.Hide);
        page.WaitForAssertion(() => Assert.Equal("hidden", page.Find("#note").TextContent), TimeSpan.FromSeconds(3));
    }
}
