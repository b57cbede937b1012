/*
 * Code-behind for a Blazor component that shows a list of uploaded-file records and lets the user
 * download or remove each one. DataBind puts in the list the caller owns, RemoveFile and Clear
 * change that same list and then re-render, and FileDownload reads the stored bytes from the
 * upload directory and sends them to the browser.
 */
#pragma warning disable IDE0290

using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;

using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Threading.Tasks;

using JalveTec.Common.AppCommon;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Services;

namespace JalveTec.RxComponents.Component
{
    public partial class RsFileDownload
    {
        /// <summary>
        /// Cascaded layout whose ShowToast reports download errors, so FileDownload's error path
        /// needs it to be present.
        /// </summary>
        [CascadingParameter] public BaseLayout MainLayout { get; set; }

        [Parameter]
        public bool IsUseDownLoad { get; set; } = true;

        [Parameter] 
        public bool IsEditMode { get; set; }

        [Parameter]
        public string Padding { get; set; }

        public ViewModel ItemSource { get; set; } = new ViewModel();

        [Inject] 
        private AppDataService AppDataSvc { get; set; } = null;

        [Inject] 
        private IBlazorDownloadFileService DownFileService { get; set; } = null;
        [Inject] 
        private NavigationManager NavManager { get; set; } = null;
        [Inject] 
        private CommonJSRuntime JS { get; set; } = null;
        [Inject] private IKTTheme KTTheme { get; set; } = null;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await Task.Delay(0);
            }
        }

        /// <summary>
        /// The caller's list instance is kept as it is, so later RemoveFile and Clear calls also
        /// change the caller's list.
        /// </summary>
        public void DataBind(List<RsFileInfo> items)
        {
            this.ItemSource.Items = null;
            this.ItemSource.Items = items;

            StateHasChanged();
        }

        /// <summary>
        /// The file is found on disk by ServerFileName, but the browser receives it under Name with
        /// ContentType. The whole file is read into memory, and any exception's message is shown as
        /// a toast.
        /// </summary>
        public async void FileDownload(RsFileInfo file)
        {
            try
            {
                string serverPath = AppCommon.UnsafeUploadPath;

                string f = System.IO.Path.Combine(serverPath, file.ServerFileName);
                var fileData = System.IO.File.ReadAllBytes(f);
                await DownFileService.DownloadFile(file.Name, fileData, file.ContentType);
            }
            catch (Exception ex)
            {
                MainLayout.ShowToast("jalvetec", ex.Message);
            }
        }

        /// <summary>
        /// The entry leaves the list before its disk file is deleted, and all exceptions are
        /// dropped, so an entry can vanish even if deleting the file fails.
        /// </summary>
        private void RemoveFile(RsFileInfo file)
        {
            // 파일 리스트에서 제거
            try
            {
                this.ItemSource.Items.Remove(file);

                // 실제 파일 제거
                string f = System.IO.Path.Combine(AppCommon.UnsafeUploadPath, file.ServerFileName);
                if (System.IO.File.Exists(f)) System.IO.File.Delete(f);

                StateHasChanged();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only the list is emptied; the files stay on disk.
        /// </summary>
        public void Clear()
        {
            this.ItemSource.Items.Clear();
            StateHasChanged();
        }

        public class ViewModel
        {
            /// <summary>
            /// Starts empty so Clear and RemoveFile work before DataBind runs; binding null makes
            /// Clear throw.
            /// </summary>
            public List<RsFileInfo> Items { get; set; } = new List<RsFileInfo>();
        }
    }
}
