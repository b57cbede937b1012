/*
 * Lets a user attach files through a browser file input or from clipboard data sent in by
 * JavaScript, writes each file at once under UploadPath with a random name, and tracks it as an
 * RsFileInfo entry. Removing an entry deletes its disk file right away if it was never saved;
 * otherwise the entry is queued in the remove list. A Save overload then deletes queued files and
 * marks every entry completed, and the database variant also deletes their FileUploadManager rows
 * and inserts rows for new uploads. On dispose, disk files of entries still incomplete are
 * deleted.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Elvavo.RxControls.Data.Entity;
using Elvavo.RxEntityFramework;
using Elvavo.RxEntityFramework.DbDac;
using JalveTec.Common.AppCommon;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.Services;
using Telerik.Blazor.Components;
using RxMES.Core.Model.BS;

namespace JalveTec.RxComponents.C2024_01;

public partial class RwFileUpload : BaseComponent, IDisposable
{
    /// <summary>
    /// Unique per instance; TriggerFileUpload passes it to the JavaScript click helper to find this
    /// component's input.
    /// </summary>
    string _id { get; set; } = "rw-fileuplod-" + shortid.ShortId.Generate();

    [Inject] BlazorDownloadFile.IBlazorDownloadFileService BlazorDownloadFileService { get; set; } = null;
    [Inject] private AppDataService AppDataSvc { get; set; } = null;
    [Inject] private BlazorDownloadFile.IBlazorDownloadFileService DownFileService { get; set; } = null;
    [Inject] private NavigationManager NavManager { get; set; } = null;
    [Inject] private CommonJSRuntime JS { get; set; } = null;
    [Inject] private JalveTec.RxComponents._keenthemes.IKTTheme KTTheme { get; set; } = null;

    private bool IsShowError { get; set; } = false;

    private bool isLoading;

    private InputFile inputFile { get; set; }

    private List<IBrowserFile> loadedFiles = new List<IBrowserFile>();
    /// <summary>
    /// 1 GiB (1,073,741,824 bytes); used both for the explicit size check and as the stream read
    /// limit.
    /// </summary>
    private long maxFileSize = 1024 * 1024 * 1024;
    private int maxAllowedFiles = 10; // 한 번에 업로드할 수 있는 최대 파일 수
    /// <summary>
    /// Entries removed by the user that were already saved; they are deleted only when a Save
    /// overload runs.
    /// </summary>
    public List<RsFileInfo> RemoveFileList { get => _removefileList; }
    [Parameter] public string UploadPath { get; set; } = AppCommon.UploadImgPath;
    [Parameter] public bool IsImgMode { get; set; } = false;

    [Parameter] public string Accept { get; set; } = null;
    /// <summary>
    /// Upper bound on the total entry count, previously loaded files included, not on files picked
    /// per selection.
    /// </summary>
    [Parameter] public int MaxFiles { get; set; } = 1;

    [Parameter] public bool IsShowRemove { get; set; } = true;
    [Parameter] public bool IsShowUpload { get; set; } = true;
    [Parameter] public bool IsShowFileContent { get; set; } = true;

    [Parameter] public EventCallback OnChanged { get; set; }
    [Parameter] public EventCallback OnRemoved { get; set; }

    /// <summary>
    /// Adopted by reference in OnParametersSetAsync, so adding, removing and clearing entries here
    /// changes the caller's list too.
    /// </summary>
    [Parameter] public List<RsFileInfo> FileList { get; set; } = new List<RsFileInfo>();

    private List<RsFileInfo> _fileList = new List<RsFileInfo>();
    private List<RsFileInfo> _removefileList = new List<RsFileInfo>();

    [Parameter] public bool ReadOnly { get; set; }

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
        // Reference comparison: a new list instance replaces the working list, but changing the
        // contents of the same list does not trigger this branch.
        if (_fileList != FileList)
        {
            _fileList = FileList;
            if (_fileList == null)
                _fileList = new List<RsFileInfo>();
            await InvokeAsync(StateHasChanged);
        }
    }
    #region network file 


    /// <summary>
    /// Handles the input's change event: each selected file is written to disk, and OnChanged is
    /// raised only if every file succeeded.
    /// </summary>
    private async Task LoadFiles(InputFileChangeEventArgs e)
    {
        try
        {
            isLoading = true;
            foreach (var file in e.GetMultipleFiles(e.FileCount))
            {
                // 한 번에 여러 개를 골라도 MaxFiles 까지만 받는다
                if (_fileList.Count >= MaxFiles)
                {
                    // With MaxFiles 3 and 2 entries already present, picking 4 files keeps only
                    // the first and silently ignores the rest.
                    break;
                }
                try
                {
                    // Throwing here goes through the inner catch, so the error is logged and
                    // rethrown; isLoading still resets in finally but OnChanged is skipped.
                    if (file.Size > maxFileSize)
                    {
                        throw new Exception($"파일 크기가 너무 큽니다: {file.Name}");
                    }
                    // Keeps the random base name and takes the extension from the user's file,
                    // e.g. random "k3j2h1g0.q9w" with "report.pdf" becomes "k3j2h1g0.pdf".
                    var fileName = Path.GetRandomFileName();
                    var changefileName = Path.GetFileNameWithoutExtension(fileName);
                    var ext = Path.GetExtension(file.Name);
                    fileName = changefileName + ext;
                    var fileInfo = CreateFileInfo(file, fileName);
                    // The entry is added before the copy, so a failed write leaves an incomplete
                    // entry that Dispose later cleans up.
                    _fileList.Add(fileInfo);

                    var path = Path.Combine(UploadPath, fileName);
                    await using FileStream fs = new(path, FileMode.Create);
                    await file.OpenReadStream(maxFileSize).CopyToAsync(fs);
                }
                catch (Exception ex)
                {
                    AppCommon.AppendErrorLog(ex, AppDataSvc.UserID);
                    throw;
                }
            }
        }
        finally
        {
            isLoading = false;
        }


        // Not reached when any file failed, because the exception propagates out of the loop.
        if (OnChanged.HasDelegate)
        {
            await OnChanged.InvokeAsync();
        }
    }

    // JavaScript Interop에서 호출될 메서드
    [JSInvokable]
    public async Task HandleClipboardFiles(FileInfo[] files)
    {
        // Called from JavaScript with base64 file contents; the outer catch logs and swallows
        // errors, so the JavaScript caller sees no exception.
        try
        {
            foreach (var file in files)
            {
                if (_fileList.Count >= MaxFiles)
                {
                    break;
                }
                var fileName = Path.GetRandomFileName();
                var changefileName = Path.GetFileNameWithoutExtension(fileName);
                var ext = Path.GetExtension(file.Name);
                fileName = changefileName + ext;
                string filePath = Path.Combine(UploadPath, fileName);
                var fileInfo = new RsFileInfo
                {
                    ServerFileName = fileName,
                    Name = file.Name,
                    ContentType = file.ContentType,
                    Size = file.Size,
                    IsNewUpload = true,
                    IsCompleted = false,
                    UploadedDate = DateTime.Now,
                };
                try
                {
                    // Unlike the file-input path, the entry is added only after a successful write
                    // and is marked completed at once, so Dispose will not delete it.
                    byte[] fileData = Convert.FromBase64String(file.Data);
                    // 서버에 파일 저장
                    await using FileStream fs = new(filePath, FileMode.Create);
                    await fs.WriteAsync(fileData, 0, fileData.Length);
                    fileInfo.IsCompleted = true;
                }
                catch (Exception ex)
                {

                    AppCommon.AppendErrorLog(ex, AppDataSvc.UserID);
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
            // Errors from the inner catch are logged a second time here; OnChanged is not raised
            // and later files are not processed.
            AppCommon.AppendErrorLog(ex, AppDataSvc.UserID);
        }

    }

    // 파일 정보를 담을 클래스
    public class FileInfo
    {
        public string Name { get; set; }
        public string ContentType { get; set; }
        public long Size { get; set; }
        /// <summary>
        /// Base64 text of the file contents, decoded in HandleClipboardFiles; this nested class
        /// hides System.IO.FileInfo inside the component.
        /// </summary>
        public string Data { get; set; }
    }

    /// <summary>
    /// async void, so callers cannot await it and exceptions are not returned to them; does nothing
    /// when read-only or already at MaxFiles.
    /// </summary>
    public async void TriggerFileUpload()
    {
        if (ReadOnly) return;
        if (_fileList.Count >= MaxFiles) return;
        await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "triggerFileInputClick", _id);
    }
    #endregion

    /// <summary>
    /// Only empties the in-memory lists; no disk files are deleted, and queued removals are
    /// forgotten.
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
    /// Shows the error for 5 seconds; the hide runs on a pool thread, so it must go through
    /// InvokeAsync to re-render.
    /// </summary>
    private void DisplayErrorMessage()
    {
        IsShowError = true;
        StateHasChanged();
        _ = Task.Run(async () =>
        {
            await Task.Delay(5000);
            IsShowError = false;
            await InvokeAsync(StateHasChanged);
        });
    }

    #region  button command 


    /// <summary>
    /// New uploads have no database row, so only their disk file is deleted; saved entries are
    /// flagged IsRemove and queued until a Save overload runs.
    /// </summary>
    private async Task RemoveFile(RsFileInfo file)
    {
        if (ReadOnly || _fileList == null) return;
        try
        {
            if (!ReadOnly && _fileList != null)
            {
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
                    await OnRemoved.InvokeAsync();
                }

                await InvokeAsync(StateHasChanged);
            }


        }
        catch (Exception ex)
        {
            AppCommon.AppendErrorLog(ex, AppDataSvc.UserID);
            throw ex;
        }
    }
    #endregion


    #region db 저장
    /// <summary>
    /// Any exception from deletion is swallowed, so callers continue even when the file cannot be
    /// deleted.
    /// </summary>
    private void RemoveServerFile(RsFileInfo file)
    {
        try
        {
            var serverFilePath = Path.Combine(UploadPath, file.ServerFileName);
            File.Delete(serverFilePath);
        }
        catch (Exception ex)
        {

        }
    }

    /// <summary>
    /// Disk-only save: deletes queued files and marks entries completed so Dispose keeps their
    /// files.
    /// </summary>
    public void Save()
    {
        foreach (var file in _removefileList.ToList())
        {
            _removefileList.Remove(file);
            RemoveServerFile(file);
        }

        foreach (var file in _fileList?.ToList())
        {
            file.IsCompleted = true;
        }
    }

    /// <summary>
    /// Deletions run before inserts; the delete item carries only FumID, and the flags mark it as
    /// neither new nor updated.
    /// </summary>
    public async Task Save(string page_no, long target_id, string attr01, BaseDac dac, string attr02 = null, string attr03 = null, string remark = null)
    {

        EntityRepository<FileUploadManager> db = new EntityRepository<FileUploadManager>();
        try
        {
            // 삭제된 파일들 처리
            foreach (var file in _removefileList.ToList())
            {
                _removefileList.Remove(file);
                RemoveServerFile(file);

                var delete_item = new FileUploadManager();
                delete_item.__IsNew = false;
                delete_item.__IsUpdate = false;
                delete_item.FumID = file.FumID;
                await db.OnlyEntityDelete(delete_item, dac);

            }

            // 새로 추가된 파일들 처리
            foreach (var file in _fileList.Where(x => x.IsNewUpload).ToList())
            {
                // Set before building the row, so the inserted row always stores IsCompleted as
                // true.
                file.IsCompleted = true;

                var newItem = new FileUploadManager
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
                    FumAttr02 = attr02,
                    FumAttr03 = attr03,
                    Remark = remark,
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                    IsRemove = false,
                    IsUse = true
                };

                // Clearing IsNewUpload afterwards keeps a repeated Save from inserting the same
                // file again and makes RemoveFile queue the row for deletion.
                await db.OnlyEntityInsert(newItem, dac);
                // 저장된 파일: 다시 저장해도 또 넣지 않고, 지우면 이 행을 지운다
                file.IsNewUpload = false;
                file.FumID = newItem.FumID;
            }

            // 모든 파일들의 상태를 완료로 변경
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
    /// Lets a parent force a re-render after changing entries from outside this component's own
    /// events.
    /// </summary>
    public void Update()
    {
        StateHasChanged();
    }

    #endregion




    /// <summary>
    /// Reads the whole file into memory and sends it under the user's original name; a missing file
    /// only writes to the console.
    /// </summary>
    private async Task DownloadFile(RsFileInfo file)
    {
        try
        {
            var customFileName = file.Name;
            string filePath = Path.Combine(UploadPath, file.ServerFileName);
            if (File.Exists(filePath))
            {
                byte[] fileBytes = await File.ReadAllBytesAsync(filePath);
                string contentType = file.ContentType;
                await BlazorDownloadFileService.DownloadFile(customFileName, fileBytes, contentType);
            }
            else
            {
                // No exception and no message to the user here, so the download quietly does
                // nothing.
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
    /// Puts the entry in the shared FileDownloadRegistry under a random key and opens a new browser
    /// tab on a URL carrying that key.
    /// </summary>
    public async Task ApiDownloadFile(RsFileInfo file)
    {
        try
        {
            // "N" format gives 32 hex digits with no dashes, which keeps the key usable as a
            // single URL path segment.
            string key = Guid.NewGuid().ToString("N");
            file.ServerFilePath = Path.Combine(UploadPath, file.ServerFileName);
            AppCommon.FileDownloadRegistry[key] = file;

            var downloadUrl = $"/api/download/{key}";
            // Calls the browser's window.open with the URL and "_blank" target.
            await JS.InvokeVoidAsync("open", downloadUrl, "_blank");


        }
        catch (Exception ex)
        {
            Console.WriteLine($"{ex}");
            throw ex;
        }
    }

    /// <summary>
    /// Deletes disk files of entries whose ServerFileName is set and that are still incomplete,
    /// i.e. file-input uploads no Save overload completed, then empties the list.
    /// </summary>
    void IDisposable.Dispose()
    {
        _fileList?.Where(x => x.IsCompleted == false && !x.ServerFileName.IsNullOrEmpty()).ToList()
        .ForEach(x => File.Delete(Path.Combine(UploadPath, x.ServerFileName)));
        _fileList?.Clear();
    }

    /// <summary>
    /// Builds the entry for a file-input upload: new, not completed, stamped with the local time.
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
            UploadedDate = DateTime.Now,
        };
    }

    #region Lightbox
    object options = new
    {
        attribute = "data-original"
    };
    #endregion

}
