/*
 * Implements the BaseLayout dialog and notification hooks by handing each one to a library
 * component: SweetAlert for confirmations, messages and errors, a toast, an item-search grid
 * popup, and a grid settings window. Methods that need an answer create a TaskCompletionSource and
 * pass its SetResult as the component callback, so the returned task completes only when the user
 * closes the dialog. ShowGridSettingWnd stores a new FieldSetRequest, waits for a render, and then
 * opens the window. Toast, ItemPopup and FieldWindow must be set before these methods run, or the
 * calls throw NullReferenceException.
 */
using JalveTec.RsComponent;
using JalveTec.RxComponents;
using JalveTec.RxComponents.C2024_01;
using JalveTec.RxComponents.Component;
using RxMES.Core.Model.System;

namespace JalveTec.RxControls.Components.Layout
{
    /// <summary>
    /// 예제 레이아웃: 라이브러리 컴포넌트가 부르는 BaseLayout 멤버만 라이브러리의 컴포넌트(스위트 알림, 토스트,
    /// 품목 팝업, 그리드 설정 창)에 넘깁니다.
    /// </summary>
    public partial class MainLayout
    {
        RsToast Toast;
        RxDataGridPopup ItemPopup;
        RwWindow FieldWindow;

        /// <summary>그리드 설정 창에 열 필드셋 (부를 때마다 새 객체라 편집기를 새로 만들어 다시 읽습니다).</summary>
        FieldSetRequest FieldSet;

        class FieldSetRequest
        {
            public Type Type;
            public string Id;
            public List<EntityFieldDetail> Columns;
            public long EmID;
        }

        public override Task<SweetAlertResult> Confirm(SweetAlertIcons icon, string message)
        {
            // The caller's await lasts until the dialog calls SetResult with the button the user
            // chose.
            var result = new TaskCompletionSource<SweetAlertResult>();
            SweetAlert.ShowDialog(new RsSweetAlertOption { Contents = message, Icon = icon, IsShowCancelButton = true, ConfirmTitle = "확인", CancelTitle = "취소" },
                3600, result.SetResult);
            return result.Task;
        }

        public override Task SwalMessage(SweetAlertIcons icon, string message, Action<SweetAlertResult> callback = null)
        {
            // Without a callback, a plain alert is shown. With one, a dialog with a single Close
            // button reports its result to the callback. In both cases the returned task is
            // already complete, so awaiting it never waits for the user.
            if (callback == null)
                SweetAlert.Show(message, icon);
            else
                SweetAlert.ShowDialog(new RsSweetAlertOption { Contents = message, Icon = icon, ConfirmTitle = "Close", ConfirmClass = "btn btn-light" }, callback: callback);
            return Task.CompletedTask;
        }

        public override Task ShowError(Exception e)
        {
            SweetAlert.Show(e.Message, SweetAlertIcons.Error);
            return Task.CompletedTask;
        }

        public override void ShowToast(string title, string msg, RsToastType type = RsToastType.Info, DateTime? date = null, string attr = "")
        {
            // When no date is given, the current local time is used. The toast receives it as text
            // in yyyy-MM-dd HH:mm:ss form.
            Toast.ShowToastMessage(title, msg, type, (date ?? DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss"), attr);
        }

        public override void ShowToast2(string title, string msg, RsToastType type = RsToastType.Info, DateTime? date = null, string attr = "")
        {
            Toast.ShowToastMessage2(title, msg, type, (date ?? DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss"), attr);
        }

        public override Task<RxGridPopupState> RxGridItemSarch(RxGridPopupType type, string[] args, List<string> filterItemTypes)
        {
            var result = new TaskCompletionSource<RxGridPopupState>();
            ItemPopup.SetPopupType(type);
            // Only the first search argument becomes the filter text, and it is null when args is
            // null or empty. The whole args array still goes to ShowDialog.
            ItemPopup.SetFitlerString(args?.FirstOrDefault(), filterItemTypes);
            ItemPopup.ShowDialog(args, callback: result.SetResult);
            return result.Task;
        }

        public override async Task ShowGridSettingWnd(Type type, string id, List<EntityFieldDetail> columnsSource, long Emid = 0)
        {
            FieldSet = new FieldSetRequest { Type = type, Id = id, Columns = columnsSource, EmID = Emid };
            // The render is awaited before Open so that the window shows content built from the
            // new FieldSet rather than the previous one.
            await InvokeAsync(StateHasChanged);
            FieldWindow.Open();
        }
    }
}
