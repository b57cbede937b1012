/*
 * Keeps a list of attached files for an upload widget. Files come from the file picker or from
 * JavaScript as base64 text, are written under UploadPath with a random server name, and are
 * tracked as RsFileInfo entries in _fileList. Removing a new upload deletes its disk file at once.
 * Removing a stored entry only flags it and queues it in _removefileList until a Save runs. The
 * Save overloads delete the queued files (and, in the database overload, their FileUploadManager
 * rows), insert rows for new uploads and mark entries completed. Dispose deletes the disk files of
 * entries not yet completed, so Save must run first to keep uploads.
 */
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using RxMES.Core.Model.BS;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Telerik.Blazor.Components;
using JalveTec.Common;
using JalveTec.Common.AppCommon;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Services;
using Elvavo.RxControls;
using Elvavo.RxControls.Data.Entity;
using Elvavo.RxEntityFramework;
using Elvavo.RxEntityFramework.DbDac;
using ViewerJsBlazor;
namespace JalveTec.RxComponents.C2024_01
{
    public partial class RwImageUpload : BaseComponent, IDisposable
    {
        /// <summary>
        /// Every write, delete and download path is built from this folder plus ServerFileName, so
        /// it must stay the same between upload and Save or removal.
        /// </summary>
        [Parameter] public string UploadPath { get; set; } = AppCommon.UploadImgPath;
        [Parameter] public bool IsImgMode { get; set; } = false;

        [Parameter] public string Accept { get; set; } = null;


        /// <summary>
        /// Caps the entries in _fileList from either source, picker or clipboard; TriggerFileUpload
        /// also refuses once the cap is reached.
        /// </summary>
        [Parameter] public int MaxFiles { get; set; } = 1;

        [Parameter] public bool IsShowRemove { get; set; } = true;
        [Parameter] public bool IsShowUpload { get; set; } = true;
        [Parameter] public bool IsShowFileContent { get; set; } = true;
        [Parameter] public EventCallback OnChanged { get; set; }
        [Parameter] public EventCallback OnRemoved { get; set; }
        /// <summary>
        /// The parent's list is adopted by reference in OnParametersSetAsync, so adds and removes
        /// made here show up in the parent's list.
        /// </summary>
        [Parameter] public List<RsFileInfo> FileList { get; set; } = new List<RsFileInfo>();

        [Parameter] public bool ReadOnly { get; set; }

        /// <summary>
        /// Unique per instance so the JavaScript helper triggerFileInputClick can find this
        /// component's input when several widgets share a page.
        /// </summary>
        private string _id { get; set; } = "rw-fileuplod-" + shortid.ShortId.Generate();
        private bool IsShowError { get; set; } = false;
        private InputFile inputFile { get; set; }


        private List<IBrowserFile> loadedFiles = new();
        private bool isLoading;
        /// <summary>
        /// Limit in bytes for both the picker stream and the decoded clipboard data.
        /// </summary>
        private long maxFileSize = 512000;
        private int maxAllowedFiles = 1;
        private List<RsFileInfo> _fileList = new List<RsFileInfo>();

        /// <summary>
        /// Stored entries removed since the last Save; a Save empties it.
        /// </summary>
        public List<RsFileInfo> RemoveFileList => _removefileList;

        private List<RsFileInfo> _removefileList = new List<RsFileInfo>();
        [Inject] private IBlazorDownloadFileService BlazorDownloadFileService { get; set; } = null;


        private object options = new { data_original = "data-original" };

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            // Reference comparison: passing the same list instance again does nothing, while a new
            // instance replaces every entry and leaves _removefileList untouched.
            if (_fileList != FileList)
            {
                _fileList = FileList;
                // A null parameter is treated as an empty list, so the rest of the code can use
                // _fileList without null checks.
                if (_fileList == null) _fileList = new List<RsFileInfo>();
                await InvokeAsync(StateHasChanged);
            }
        }
        private async Task LoadFiles(InputFileChangeEventArgs e)
        {
            try
            {
                isLoading = true;
                // Every picked file is taken from the input, but no more than MaxFiles are kept:
                // the upload box is hidden once _fileList.Count reaches MaxFiles, and one
                // multi-select stops there too.
                foreach (var file in e.GetMultipleFiles(e.FileCount))
                {
                    if (_fileList.Count >= MaxFiles)
                    {
                        break;
                    }
                    // A random name keeps the client's name out of the server path; the client's
                    // name is kept only in the entry's Name.
                    var fileName = Path.GetRandomFileName();
                    var fileInfo = CreateFileInfo(file, fileName);
                    try
                    {
                        // The entry is added before its bytes are written.
                        _fileList.Add(fileInfo);
                        var path = Path.Combine(UploadPath, fileName);
                        using FileStream fs = new(path, FileMode.Create);
                        // OpenReadStream throws once more than maxFileSize bytes (512000) are
                        // read.
                        await file.OpenReadStream(maxFileSize).CopyToAsync(fs);
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged, the file's entry and partial file go, and the
                        // rest of the files in the batch are still taken.
                        AppCommon.AppendErrorLog(ex, AppDataSvc.UserID);
                        _fileList.Remove(fileInfo);
                        RemoveServerFile(fileInfo);
                    }
                }
            }
            finally { isLoading = false; }

            // Raised after the loop even when every file failed or the cap stopped all of them.
            if (OnChanged.HasDelegate)
            {
                await OnChanged.InvokeAsync();
            }
        }
        /// <summary>
        /// Called from JavaScript with each file's content as base64 text in Data. Unlike
        /// LoadFiles, the entry is added only after its bytes are written.
        /// </summary>
        [JSInvokable]
        public async Task HandleClipboardFiles(FileInfo[] files)
        {
            try
            {
                foreach (var file in files)
                {
                    if (_fileList.Count >= MaxFiles)
                    {
                        break;
                    }
                    string fileName = Path.GetRandomFileName();
                    string filePath = Path.Combine(UploadPath, fileName);
                    RsFileInfo fileInfo = new RsFileInfo
                    {
                        ServerFileName = fileName,
                        Name = file.Name,
                        ContentType = file.ContentType,
                        Size = file.Size,
                        IsNewUpload = true,
                        IsCompleted = false,
                        UploadedDate = DateTime.Now
                    };
                    try
                    {
                        // Invalid base64 throws here, and the size limit is checked on the decoded
                        // length, not on the Size the script reported.
                        byte[] fileData = Convert.FromBase64String(file.Data);
                        if (fileData.Length > maxFileSize)
                        {
                            throw new IOException($"Supplied file with size {fileData.Length} bytes exceeds the maximum of {maxFileSize} bytes.");
                        }
                        using FileStream fs = new FileStream(filePath, FileMode.Create);
                        await fs.WriteAsync(fileData, 0, fileData.Length);
                        fileInfo.IsCompleted = true;
                    }
                    catch (Exception ex)
                    {
                        AppCommon.AppendErrorLog(ex, AppDataSvc.UserID);
                        // The rethrow ends the batch: remaining files are skipped, OnChanged is
                        // not raised, and the outer catch logs the same exception a second time.
                        // Files added earlier in the loop stay in the list.
                        throw;
                    }

                    _fileList.Add(fileInfo);
                }

                if (OnChanged.HasDelegate)
                {
                    await OnChanged.InvokeAsync();
                }
            }
            catch (Exception ex)
            {
                AppCommon.AppendErrorLog(ex, AppDataSvc.UserID);
            }
        }

        /// <summary>
        /// Shape of each item sent by JavaScript. Inside this class the name hides
        /// System.IO.FileInfo.
        /// </summary>
        public class FileInfo
        {
            public string Name { get; set; }
            public string ContentType { get; set; }
            public long Size { get; set; }
            public string Data { get; set; }

        }
        /// <summary>
        /// async void, so callers cannot await it or see its exceptions. It returns early in
        /// read-only mode or once MaxFiles entries exist.
        /// </summary>
        public async void TriggerFileUpload()
        {
            if (ReadOnly) return;
            if (_fileList.Count >= MaxFiles) return;
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "triggerFileInputClick", _id);
        }
        /// <summary>
        /// Also drops pending removals, so Save will no longer delete those stored files. Because
        /// _fileList may be the parent's list, the parent's list is emptied too.
        /// </summary>
        public void Clear()
        {
            _fileList.Clear();
            _removefileList.Clear();
            StateHasChanged();
        }
        private async void Attach()
        {
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "triggerClick", inputFile.Element);

        }
        /// <summary>
        /// Shows the error for 5 seconds. The delayed reset runs off the render thread, which is
        /// why it re-renders through InvokeAsync.
        /// </summary>
        private void DisplayErrorMessage()
        {
            IsShowError = true;
            StateHasChanged();
            Task.Run(async () =>
            {
                await Task.Delay(5000);
                IsShowError = false;
                await InvokeAsync(StateHasChanged);
            });
        }

        /// <summary>
        /// New uploads have no database row, so their disk file goes now. Stored entries are only
        /// flagged IsRemove and queued, so nothing is deleted until Save.
        /// </summary>
        private async Task RemoveFile(RsFileInfo file)
        {
            if (ReadOnly || _fileList == null) return;
            try
            {
                if (ReadOnly || _fileList == null) return;
                await Task.Delay(0);
                if (file.IsNewUpload)
                {
                    RemoveServerFile(file);
                    _fileList.Remove(file);
                }
                else
                {
                    file.IsRemove = true;
                    _fileList.Remove(file);
                    _removefileList.Add(file);
                }

                if (OnRemoved.HasDelegate)
                {
                    //서버에서 삭제하는게 아닌 삭제여부가 Y로 저장되어야함.
                    await OnRemoved.InvokeAsync();
                }
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                AppCommon.AppendErrorLog(ex, AppDataSvc.UserID);
                throw ex;
            }
        }
        /// <summary>
        /// Any failure is swallowed, including a null ServerFileName, so callers never see a delete
        /// error. File.Delete itself does not throw for a file that is absent.
        /// </summary>
        private void RemoveServerFile(RsFileInfo file)
        {
            try
            {
                var filePath = Path.Combine(UploadPath, file.ServerFileName);
                File.Delete(filePath);
            }
            catch (Exception)
            {
            }
        }

        // 도큐먼트를 저장하는 메서드
        public void Save()
        {
            // Iterates a snapshot because the loop removes from _removefileList as it goes.
            foreach (var file in _removefileList.ToList())
            {
                _removefileList.Remove(file);
                RemoveServerFile(file);
            }
            // Marking every entry completed keeps Dispose from deleting their files.
            foreach (var file in _fileList?.ToList())
            {
                file.IsCompleted = true;
            }
        }

        /// <summary>
        /// 삭제된 파일은 서버와 DB에서 제거하고, 새로 업로드된 파일은 DB에 등록
        /// </summary>
        public async Task Save(string page_no, long target_id, string attr01, BaseDac dac)
        {
            // The repository is created per call, and every insert and delete goes through the
            // caller's dac.
            EntityRepository<FileUploadManager> db = new EntityRepository<FileUploadManager>();
            try
            {
                foreach (var file in _removefileList.ToList())
                {
                    _removefileList.Remove(file);
                    RemoveServerFile(file);
                    // Only FumID identifies the row to delete; both flags are false so the item is
                    // not treated as a new or updated row.
                    FileUploadManager delete_item = new FileUploadManager();
                    delete_item.__IsNew = false;
                    delete_item.__IsUpdate = false;
                    delete_item.FumID = file.FumID;

                    await db.OnlyEntityDelete(delete_item, dac);
                }

                // Only entries uploaded in this session are inserted; entries that came from the
                // parent as stored ones are skipped.
                foreach (var file in _fileList.ToList().Where(x => x.IsNewUpload))
                {
                    file.IsCompleted = true;

                    var newItem = new FileUploadManager()
                    {
                        __IsNew = true,
                        PageNo = page_no,
                        TargetID = target_id,
                        Name = file.Name,
                        Size = file.Size,
                        ServerFileName = file.ServerFileName,
                        ContentType = file.ContentType,
                        IsCompleted = file.IsCompleted,
                        FumAttr01 = attr01,
                        CreateDate = DateTime.Now,
                        UpdateDate = DateTime.Now,
                        IsRemove = false,
                        IsUse = true
                    };

                    await db.OnlyEntityInsert(newItem, dac);
                    // Now stored: a second Save does not insert it again, and removing it deletes this row.
                    file.IsNewUpload = false;
                    // FumID is read from newItem after the insert and copied back, so a later
                    // removal queues the row with this ID.
                    file.FumID = newItem.FumID;
                }

                // Marks every remaining entry, not only the new ones, so Dispose leaves all of
                // their files in place.
                foreach (var file in _fileList?.ToList())
                {
                    file.IsCompleted = true;
                }
            }
            catch (Exception ex)
            {
                AppCommon.AppendErrorLog(ex, AppDataSvc.UserID);
                throw ex;
            }
        }

        /// <summary>
        /// Entries still not completed are treated as abandoned uploads, and their disk files are
        /// deleted. Entries without a ServerFileName are skipped. Clearing the list also clears the
        /// parent's list when the two are shared.
        /// </summary>
        void IDisposable.Dispose()
        {
            foreach (var file in _fileList?.ToList().Where(x => !x.IsCompleted && !x.ServerFileName.IsNullOrEmpty()))
            {
                var path = Path.Combine(UploadPath, file.ServerFileName);
                File.Delete(path);
            }
            _fileList?.Clear();
        }
        /// <summary>
        /// Needed after the parent changes the shared list's contents in place, since
        /// OnParametersSetAsync only notices a different list instance.
        /// </summary>
        public void Update()
        {

            StateHasChanged();

        }
        [Inject] private AppDataService AppDataSvc { get; set; } = null;
        [Inject] private IBlazorDownloadFileService DownFileService { get; set; } = null;
        [Inject] private NavigationManager NavManager { get; set; } = null;
        [Inject] private CommonJSRuntime JS { get; set; } = null;
        [Inject] private IKTTheme KTTheme { get; set; } = null;

        /// <summary>
        /// Reads the whole file into memory and sends it under the client's original name and
        /// content type. A missing file is only written to the console.
        /// </summary>
        private async Task DownloadFile(RsFileInfo file)
        {
            try
            {
                string customFileName = file.Name;
                string filePath = Path.Combine(UploadPath, file.ServerFileName);
                if (File.Exists(filePath))
                {
                    byte[] fileBytes = await File.ReadAllBytesAsync(filePath);
                    string contentType = file.ContentType;
                    await BlazorDownloadFileService.DownloadFile(customFileName, fileBytes, contentType);
                }
                else
                {
                    Console.WriteLine("File not found");
                }


            }
            catch (Exception ex)
            {
                AppCommon.AppendErrorLog(ex, AppDataSvc.UserID);
                throw ex;
            }
        }
        /// <summary>
        /// Registers the entry in the shared AppCommon.FileDownloadRegistry under a random
        /// 32-hex-digit key and opens /api/download/{key} in a new tab. The key is the only link
        /// between that URL and the entry.
        /// </summary>
        public async Task ApiDownloadFile(RsFileInfo file)
        {
            try
            {
                var key = Guid.NewGuid().ToString("N");

                file.ServerFilePath = Path.Combine(UploadPath, file.ServerFileName);
                AppCommon.FileDownloadRegistry[key] = file;


                var downloadUrl = $"/api/download/{key}";
                await JS.InvokeVoidAsync("open", downloadUrl, "_blank");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{ex}");
                throw ex;
            }
        }

        /// <summary>
        /// Entries start as new and not completed, which makes Save insert them and Dispose delete
        /// their file unless a Save comes first.
        /// </summary>
        private RsFileInfo CreateFileInfo(IBrowserFile file, string serverFileName)
        {
            return new RsFileInfo
            {
                ServerFileName = serverFileName,
                Name = file.Name,
                ContentType = file.ContentType,
                Size = file.Size,
                IsNewUpload = true,
                IsCompleted = false,
                UploadedDate = DateTime.Now
            };
        }
    }
}
