/*
 * Exercises the upload, download and report viewer components against real files and a real
 * database. Upload components write picked, pasted or captured files into the test folder under
 * server names, list them, delete removed unsaved files, and delete unsaved ones on disposal. Save
 * records rows in BS_FileUploadManager under a per-test page key that the test reads back and
 * removes. Count and size limits, error logging and alerts raised through MainLayout are checked
 * too. The report viewer runs against the in-process web host and against an HTTP client factory
 * that fails.
 */
using Bunit;
using JalveTec.Common.AppCommon;
using JalveTec.RxComponents.C2024_01;
using JalveTec.RxComponents.Component;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using JalveTec.RsComponent;
using JalveTec.RxControls.Components.Layout;
using JalveTec.RxComponents.Tests.Rules;
using JalveTec.Services;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace JalveTec.RxComponents.Tests.Jobs;

/// <summary>
/// 업로드는 테스트마다 새 임시 폴더(UploadPath, AppCommon.UploadImgPath)에 쓰고, 끝나면 지운다. AppCommon 의 폴더를 바꾸므로
/// (호스트를 띄우는 J41 도) 다른 테스트와 따로 돈다.
/// </summary>
[Collection(nameof(AppCommonStatics))]
public sealed class FileJobTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test gets its own empty folder.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("rx-upload-").FullName;
    // 1x1 PNG
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

    /// <summary>
    /// Both the image path and the other upload path point at the folder; some tests then move the
    /// image path to a subfolder.
    /// </summary>
    public FileJobTests() => AppCommon.UploadImgPath = AppCommon.UnsafeUploadPath = dir;

    /// <summary>
    /// The recursive delete also removes the img subfolder some tests create.
    /// </summary>
    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// Top-level file names only, sorted so comparisons do not depend on the order the folder is
    /// enumerated.
    /// </summary>
    string[] Stored() => Directory.GetFiles(dir).Select(Path.GetFileName).Order().ToArray();

    [Fact]
    public async Task J37_RsFileUpload_PickedAndCapturedFilesAreWrittenListedRemovedAndSaved()
    {
        using var ctx = new RxTestContext();
        // startVideo is answered true so the capture button stays usable; the layout test leaves
        // it unset and gets the no-camera alert instead.
        ctx.JSInterop.Setup<bool>("startVideo", "videoFeed", 0).SetResult(true);
        var cut = ctx.Render<RsFileUpload>(p => p.Add(x => x.UploadPath, dir).Add(x => x.UseVideoCapture, true));
        // Names shown in the upload list, in list order.
        string[] Listed() => cut.FindAll("[data-dz-name]").Select(s => s.TextContent).ToArray();

        // 카메라: 캡쳐하면 스크립트가 프레임을 ProcessImage 로 돌려준다
        await cut.Find("button.btn-primary").ClickAsync(new());
        // Capturing calls getFrame with the video and frame element IDs as its first two
        // arguments.
        Assert.Equal(["videoFeed", "currentFrame"], ctx.JsCalls("getFrame").Single().Take(2));
        // The frame comes back as a PNG data URL and becomes the first FileList entry; its stored
        // bytes equal the decoded image exactly.
        await cut.InvokeAsync(() => cut.Instance.ProcessImage("data:image/png;base64," + Convert.ToBase64String(Png)));
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("도면 A", "a.txt"), InputFileContent.CreateFromText("도면 B", "b.txt"));
        // One captured image plus two picked text files gives three files on disk.
        Assert.Equal(3, Stored().Length);
        Assert.Equal(Png, File.ReadAllBytes(Path.Combine(dir, cut.Instance.FileList[0].ServerFileName)));
        // Skip(1) passes over the captured image, whose listed name is not checked.
        Assert.Equal(["a.txt", "b.txt"], Listed().Skip(1));

        // The third delete button removes b.txt: two names stay listed, and the count of three
        // after the next upload (captured, a.txt, c.txt) shows its file was deleted too.
        await cut.FindAll(".dropzone-delete")[2].ClickAsync(new());
        Assert.Equal(2, Listed().Length);
        // Save marks the files listed now as kept; c.txt is picked only after it, so it stays
        // unsaved.
        cut.Instance.Save();
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("임시", "c.txt"));
        Assert.Equal(3, Stored().Length);
        // The captured image and a.txt are the two saved entries expected to survive disposal.
        var kept = cut.Instance.FileList.Take(2).Select(f => f.ServerFileName).Order().ToArray();
        // Disposing the components deletes the unsaved c.txt and stops the video feed.
        await ctx.Renderer.DisposeComponents();

        Assert.Equal(kept, Stored());
        // stopVideo is polled for rather than asserted straight after disposal.
        await RxTestContext.Until(() => ctx.JsCalls("stopVideo").Count > 0);
        Assert.Equal(["videoFeed"], ctx.JsCalls("stopVideo").Single());
    }

    [Fact]
    public async Task J38_RsFileDownload_ListsDownloadsAndDeletesInEditMode()
    {
        using var ctx = new RxTestContext();
        // The download script module is stubbed so the name and bytes passed to downloadFile can
        // be read back.
        var module = ctx.JSInterop.SetupModule("./_content/Stubs/BlazorDownloadFile.js");
        // Files the component will serve are written straight into the folder under their server
        // names.
        File.WriteAllText(Path.Combine(dir, "srv1.txt"), "검사 성적서");
        File.WriteAllText(Path.Combine(dir, "srv2.txt"), "x");
        // Edit mode adds the delete button the test clicks later.
        var cut = ctx.Render<RsFileDownload>(p => p.Add(x => x.IsEditMode, true));
        await cut.InvokeAsync(() => cut.Instance.DataBind([
            new RsFileInfo { Name = "성적서.txt", ServerFileName = "srv1.txt", ContentType = "text/plain", Size = 2048 },
            new RsFileInfo { Name = "메모.txt", ServerFileName = "srv2.txt", ContentType = "text/plain", Size = 1 }]));
        Assert.Equal(["성적서.txt", "메모.txt"], cut.FindAll("tbody .text-gray-800").Select(d => d.TextContent));
        // Size 2048 is shown as 2 KB, that is 2048 / 1024.
        Assert.Equal("2 KB", cut.FindAll("tbody tr")[0].Children[1].TextContent);

        await cut.FindAll("button.w-100px")[0].ClickAsync(new());
        var args = module.Invocations["downloadFile"].Single().Arguments;
        // downloadFile receives the display name and the bytes read from the matching server file.
        Assert.Equal(("성적서.txt", "검사 성적서"), (args[0], System.Text.Encoding.UTF8.GetString((byte[])args[1])));
        // The first trash button deletes the first file from disk and from the table.
        await cut.Find("button:has(.fa-trash-can)").ClickAsync(new());

        Assert.Equal(["srv2.txt"], Stored());
        Assert.Equal(["메모.txt"], cut.FindAll("tbody .text-gray-800").Select(d => d.TextContent));
    }

    [Fact]
    public async Task J39_RwFileUpload_WritesListsPreviewsRemovesDownloadsAndSaves()
    {
        using var ctx = new RxTestContext();
        AppCommon.UploadImgPath = Path.Combine(dir, "img"); // 미리보기도 UploadPath 에서 읽는다
        var module = ctx.JSInterop.SetupModule("./_content/Stubs/BlazorDownloadFile.js");
        // changed counts OnChanged; one pick of two files is expected to raise it once.
        var changed = 0;
        var cut = ctx.Render<RwFileUpload>(p => p.Add(x => x.UploadPath, dir).Add(x => x.MaxFiles, 3)
            .Add(x => x.OnChanged, EventCallback.Factory.Create(this, () => changed++)));

        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("작업 지시", "지시서.txt", contentType: "text/plain"),
            InputFileContent.CreateFromBinary(Png, "사진.png", contentType: "image/png"));
        var files = cut.Instance.FileList;
        Assert.Equal(1, changed);
        // Each upload is written to the folder under its ServerFileName.
        Assert.Equal(files.Select(f => f.ServerFileName).Order(), Stored());
        Assert.Equal(["지시서.txt", "사진.png"], cut.FindAll(".dock-content span.text-truncate").Select(s => s.TextContent));
        // Only the PNG gets a preview, built as a data URL from the stored bytes.
        Assert.Equal("data:image;base64," + Convert.ToBase64String(Png), cut.Find("img.rw-fileupload-image-container").GetAttribute("src"));
        // With two of three slots used the upload prompt is still shown; J40 shows it hidden once
        // the only slot is full.
        Assert.Single(cut.FindAll("span:contains('파일업로드')"));

        // Clicking the first row downloads it through the script module with name, bytes and
        // content type.
        await cut.FindAll(".dock-content.cursor-pointer")[0].ClickAsync(new());
        var download = module.Invocations["downloadFile"].Single().Arguments;
        Assert.Equal(("지시서.txt", "작업 지시", "text/plain"), (download[0], System.Text.Encoding.UTF8.GetString((byte[])download[1]), download[2]));
        // ApiDownloadFile opens /api/download/ followed by a key, and the registry maps that key
        // to the stored file's full path.
        await cut.InvokeAsync(() => cut.Instance.ApiDownloadFile(files[1]));
        var url = (string)ctx.JsCalls("open").Single()[0];
        Assert.Equal(Path.Combine(dir, files[1].ServerFileName), AppCommon.FileDownloadRegistry[url["/api/download/".Length..]].ServerFilePath);

        // The second row's remove control deletes the unsaved picture from disk and from FileList.
        await cut.FindAll(".fa-xmark")[1].ParentElement.ParentElement.ClickAsync(new());
        Assert.Equal(["지시서.txt"], files.Select(f => f.Name));
        Assert.Single(Stored());

        // A random page number keeps this test's database rows apart from any others.
        var page = "T" + Guid.NewGuid().ToString("N")[..12];
        // Save records the listed files under the page, target ID 7 and a category, marked
        // IsCompleted.
        await cut.InvokeAsync(() => cut.Instance.Save(page, 7, "첨부", AppCommon.CreateDac()));
        await cut.InvokeAsync(() => cut.Instance.Save(page, 7, "첨부", AppCommon.CreateDac())); // 두 번 저장해도 한 행
        var dac = AppCommon.CreateDac();
        var p = new Dictionary<string, object> { ["@p"] = page };
        // GROUP_CONCAT returning a single name shows the second Save added no duplicate row.
        Assert.Equal("지시서.txt", await dac.ExecuteScalarAsync("SELECT GROUP_CONCAT(`Name`) FROM `BS_FileUploadManager` WHERE `PageNo` = @p AND `TargetID` = 7 AND `IsCompleted` = 1", p));
        // The rows are deleted so the test leaves nothing in the table.
        await dac.ExecuteNonQueryAsync("DELETE FROM `BS_FileUploadManager` WHERE `PageNo` = @p", p);

        // 저장한 파일을 빼면 RemoveFileList 에 오르고, 파일은 다음 저장까지 남는다
        var saved = files[0].ServerFileName;
        await cut.Find(".fa-xmark").ParentElement.ParentElement.ClickAsync(new());
        // The removed saved file goes onto RemoveFileList for the next Save to process.
        Assert.Equal(["지시서.txt"], cut.Instance.RemoveFileList.Select(f => f.Name));

        // 저장한 파일은 남고, 저장하지 않은 새 파일은 컴포넌트가 사라질 때 지운다
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("임시", "임시.txt"));
        // Two files on disk: the saved one and the new temporary one.
        Assert.Equal(2, Stored().Length);
        await ctx.Renderer.DisposeComponents();
        // Disposal deletes only the unsaved temporary file.
        Assert.Equal([saved], Stored());
    }

    [Fact]
    public async Task J40_RwImageUpload_WritesPreviewsKeepsTheLimitAndRemoves()
    {
        using var ctx = new RxTestContext();
        AppCommon.UploadImgPath = Path.Combine(dir, "img"); // 미리보기도 UploadPath 에서 읽는다
        var removed = 0;
        var cut = ctx.Render<RwImageUpload>(p => p.Add(x => x.UploadPath, dir).Add(x => x.MaxFiles, 1)
            .Add(x => x.OnRemoved, EventCallback.Factory.Create(this, () => removed++)));
        // Before any upload the image upload prompt is shown.
        Assert.Single(cut.FindAll("span:contains('이미지업로드')"));

        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Png, "불량.png", contentType: "image/png"));
        Assert.Equal("data:image;base64," + Convert.ToBase64String(Png), cut.Find("img").GetAttribute("src"));
        // With the single MaxFiles slot filled, the prompt disappears.
        Assert.Empty(cut.FindAll("span:contains('이미지업로드')"));
        await cut.InvokeAsync(cut.Instance.TriggerFileUpload);
        // With the list full, TriggerFileUpload makes no file input click call.
        Assert.Empty(ctx.JsCalls("triggerFileInputClick"));
        Assert.Single(Stored());

        // Removing the unsaved image raises OnRemoved once and deletes its file and preview.
        await cut.Find(".fa-xmark").ParentElement.ParentElement.ClickAsync(new());
        Assert.Equal(1, removed);
        Assert.Empty(Stored());
        Assert.Empty(cut.FindAll("img"));

        // 두 번 저장해도 한 행; 저장한 그림을 빼면 RemoveFileList 에 오르고, 다음 저장이 그 행을 지운다
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Png, "양품.png", contentType: "image/png"));
        var page = "T" + Guid.NewGuid().ToString("N")[..12];
        var p = new Dictionary<string, object> { ["@p"] = page };
        var dac = AppCommon.CreateDac();
        // Both saves share one data access object; the query after them expects one row for the
        // new image.
        await cut.InvokeAsync(() => cut.Instance.Save(page, 8, "사진", dac));
        await cut.InvokeAsync(() => cut.Instance.Save(page, 8, "사진", dac));
        Assert.Equal("양품.png", await dac.ExecuteScalarAsync("SELECT GROUP_CONCAT(`Name`) FROM `BS_FileUploadManager` WHERE `PageNo` = @p", p));
        await cut.Find(".fa-xmark").ParentElement.ParentElement.ClickAsync(new());
        Assert.Equal(["양품.png"], cut.Instance.RemoveFileList.Select(f => f.Name));
        // This Save processes RemoveFileList: it deletes the row and the stored file.
        await cut.InvokeAsync(() => cut.Instance.Save(page, 8, "사진", dac));
        // COUNT(*) comes back as a long, hence 0L.
        Assert.Equal(0L, await dac.ExecuteScalarAsync("SELECT COUNT(*) FROM `BS_FileUploadManager` WHERE `PageNo` = @p", p));
        Assert.Empty(Stored());
    }

    [Fact]
    public async Task Uploads_KeepTheCountAndSizeLimits()
    {
        using var ctx = new RxTestContext();
        // Builds a clipboard entry from raw bytes; Size is the true length, which the image size
        // check below depends on.
        RwImageUpload.FileInfo Pasted(byte[] data) => new() { Name = "붙여넣기.png", ContentType = "image/png", Size = data.Length, Data = Convert.ToBase64String(data) };
        // Both components write into the same folder, so Stored counts files from both.
        var images = ctx.Render<RwImageUpload>(p => p.Add(x => x.UploadPath, dir).Add(x => x.MaxFiles, 2));
        var files = ctx.Render<RwFileUpload>(p => p.Add(x => x.UploadPath, dir).Add(x => x.MaxFiles, 1));

        // 붙여넣기는 MaxFiles 까지만 받는다
        await images.InvokeAsync(() => images.Instance.HandleClipboardFiles([Pasted(Png), Pasted(Png), Pasted(Png)]));
        await files.InvokeAsync(() => files.Instance.HandleClipboardFiles([
            new() { Name = "a.txt", ContentType = "text/plain", Size = 1, Data = "YQ==" }, new() { Name = "b.txt", Data = "Yg==" }]));
        Assert.Equal((2, 1), (images.Instance.FileList.Count, files.Instance.FileList.Count));
        Assert.Equal(3, Stored().Length);

        // 한 번에 고른 파일도 MaxFiles 까지만 받는다 (열 개가 넘어도)
        files.Instance.FileList.Clear();
        files.FindComponent<InputFile>().UploadFiles(Enumerable.Range(1, 11).Select(i => InputFileContent.CreateFromText("x", $"{i}.txt")).ToArray());
        images.Instance.FileList.Clear();
        images.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Png, "1.png"), InputFileContent.CreateFromBinary(Png, "2.png"), InputFileContent.CreateFromBinary(Png, "3.png"));
        // Of eleven picked text files only 1.txt is kept, and of three images two.
        Assert.Equal((2, "1.txt"), (images.Instance.FileList.Count, string.Join(",", files.Instance.FileList.Select(f => f.Name))));
        Assert.Equal(6, Stored().Length);

        // 이미지는 512000 바이트를 넘으면 받지 않고 오류 로그에 남긴다
        var big = new byte[512001];
        var dac = AppCommon.CreateDac();
        // The highest log ID before the oversized uploads, so only rows written after it are
        // counted.
        var lastLog = await dac.ExecuteScalarAsync("SELECT COALESCE(MAX(`ErrorLogID`), 0) FROM `BASE_ErrorLog`", null);
        images.Instance.FileList.Clear(); // 자리를 비워 크기 검사까지 가게 한다
        await images.InvokeAsync(() => images.Instance.HandleClipboardFiles([Pasted(big)]));
        Assert.Empty(images.Instance.FileList);
        // 고른 큰 파일은 목록에도 폴더에도 남지 않고, 함께 고른 파일은 받는다
        images.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(big, "큰.png"), InputFileContent.CreateFromBinary(Png, "작은.png"));
        Assert.Equal(["작은.png"], images.Instance.FileList.Select(f => f.Name));
        // Only the small image is added: 6 + 1 = 7.
        Assert.Equal(7, Stored().Length);
        await ctx.Renderer.DisposeComponents();
        // Disposal deletes only files still listed, the small image and 1.txt, leaving 7 - 2 = 5.
        Assert.Equal(5, Stored().Length);
        // 붙여넣기는 안쪽과 바깥쪽 catch 가 한 번씩, 고른 파일은 한 번 남긴다 (로그는 기다리지 않고 쓴다)
        Task<object> Logged() => dac.ExecuteScalarAsync("SELECT COUNT(*) FROM `BASE_ErrorLog` WHERE `ErrorLogID` > @id AND `UserID` = 1 "
            + "AND `Message` LIKE '%512001 bytes exceeds the maximum of 512000%'", new Dictionary<string, object> { ["@id"] = lastLog });
        // Until repeats the query until three matching rows exist.
        await RxTestContext.Until(async () => Equals(await Logged(), 3L));
        Assert.Equal(3L, await Logged());
    }

    [Fact]
    public async Task FileErrors_ReachTheUserThroughTheLayout()
    {
        using var ctx = new RxTestContext();
        RsFileDownload download = null;
        // MainLayout hosts the components so their alerts and toasts are raised through the
        // layout.
        var layout = ctx.Render<MainLayout>(p => p.Add(x => x.Body, b =>
        {
            b.OpenComponent<RsFileUpload>(0);
            b.AddComponentParameter(1, "UploadPath", dir);
            b.AddComponentParameter(2, "UseVideoCapture", true);
            b.CloseComponent();
            b.OpenComponent<RsFileDownload>(3);
            // The download component is captured by reference so DataBind can be called on it
            // later.
            b.AddComponentReferenceCapture(4, r => download = (RsFileDownload)r);
            b.CloseComponent();
        }));

        // 카메라가 없으면 (startVideo 가 false) 알림을 띄우고 캡쳐 단추를 숨긴다
        await RxTestContext.Until(() => ctx.JsCalls("AppCommon.showSwal").Count > 0);
        // The fourth argument of showSwal is the alert option holding the message text.
        Assert.Equal("카메라가 없거나 권한이 없습니다.", ((RsSweetAlertOption)ctx.JsCalls("AppCommon.showSwal").Single()[3]).Contents);
        // The capture button's container is hidden with d-none.
        Assert.Contains("d-none", layout.Find("button.min-w-300px").ParentElement.ClassList);

        // 없는 파일을 내려받으면 토스트로 알린다
        await layout.InvokeAsync(() => download.DataBind([new RsFileInfo { Name = "없음.txt", ServerFileName = "missing.txt" }]));
        await layout.Find("button.w-100px").ClickAsync(new());
        var toast = ctx.JsCalls("AppCommon.showToast").Single();
        Assert.Equal("jalvetec", toast[0]);
        // The toast message names the missing server file.
        Assert.Contains("missing.txt", (string)toast[1]);
    }

    [Fact]
    public async Task J41_RwReportViewer_ShowsPrintsAndDownloadsTheReportFromTheHost()
    {
        // The web application runs in process; HostClients hands out its client for every name so
        // the viewer's requests reach it.
        using var host = new WebApplicationFactory<Program>();
        using var ctx = new RxTestContext();
        ctx.Services.AddSingleton<IHttpClientFactory>(new HostClients(host));
        var cut = ctx.Render<RwReportViewer>(p => p.Add(x => x.Title, "출하").Add(x => x.ItemSource, new JalveTecReportModel { ReportName = "출하명세서" }));
        // Decodes base64 as Latin1 so binary content can be checked as text, such as the PDF
        // header.
        string Text(object base64) => System.Text.Encoding.Latin1.GetString(Convert.FromBase64String((string)base64));

        await cut.InvokeAsync(() => cut.Instance.Show());
        await RxTestContext.Until(() => ctx.JsCalls("rwReportViewer_show").Count > 0);
        // Show sends the iframe ID, the PDF as base64, and false as the print flag.
        var shown = ctx.JsCalls("rwReportViewer_show").Single();
        Assert.Equal((cut.Find("iframe").Id, false), (shown[0], shown[2]));
        Assert.StartsWith("%PDF-", Text(shown[1]));
        // The loading overlay is gone once the report is shown.
        Assert.Empty(cut.FindAll(".loading-container"));

        Assert.True(await cut.InvokeAsync(cut.Instance.Print));
        // Print shows the report again with the print flag true.
        Assert.Equal(true, ctx.JsCalls("rwReportViewer_show").Last()[2]);
        // The toolbar button downloads the Excel form named after Title; read with its header row,
        // it has Field and Value columns.
        await cut.Find(".btn-min").ClickAsync(new());
        var xlsx = ctx.JsCalls("rwReportViewer_download").Single();
        Assert.Equal("출하.xlsx", xlsx[0]);
        var rows = MiniExcelLibs.MiniExcel.Query(new MemoryStream(Convert.FromBase64String((string)xlsx[1])), useHeaderRow: true).ToList();
        Assert.Contains(rows, r => r.Field == "reportName" && r.Value == "출하명세서");
        // Download sends the PDF under the title with a .pdf extension.
        Assert.True(await cut.InvokeAsync(() => cut.Instance.Download()));
        Assert.Equal("출하.pdf", ctx.JsCalls("rwReportViewer_download").Last()[0]);

        // 보고서 이름이 없으면 요청하지 않고 알린다
        cut.Render(p => p.Add(x => x.ItemSource, new JalveTecReportModel()));
        Assert.False(await cut.InvokeAsync(cut.Instance.Print));
        Assert.Equal("Report name is required.", ctx.JsCalls("alert").Single()[0]);

        // 서버가 실패를 답하면 false; 요청 자체가 실패해도 도구 단추는 알리기만 한다
        using var failing = new RxTestContext();
        // A separate context gets the failing client factory.
        failing.Services.AddSingleton<IHttpClientFactory>(new FailingClients());
        var failed = failing.Render<RwReportViewer>(p => p.Add(x => x.Title, "출하").Add(x => x.ItemSource, new JalveTecReportModel { ReportName = "출하명세서" }));
        // The PDF request gets HTTP 500, so Download returns false and alerts with the response
        // body.
        Assert.False(await failed.InvokeAsync(() => failed.Instance.Download()));
        await failed.Find(".btn-min").ClickAsync(new());
        // The failed Excel request produces no download, only an alert with the exception message.
        Assert.Empty(failing.JsCalls("rwReportViewer_download"));
        Assert.Equal(["Failed to load report: 렌더 실패", "Error: 연결 실패"], failing.JsCalls("alert").Select(a => (string)a[0]));
    }

    /// <summary>The pdf export answers 500, the xlsx request fails.</summary>
    sealed class FailingClients : HttpMessageHandler, IHttpClientFactory
    {
        /// <summary>
        /// disposeHandler is false, so disposing a created client leaves this shared handler usable
        /// for the next one.
        /// </summary>
        public HttpClient CreateClient(string name) => new(this, false);
        /// <summary>
        /// Paths ending in pdf get a 500 with a body; any other request throws
        /// HttpRequestException.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            => request.RequestUri.AbsolutePath.EndsWith("pdf")
                ? Task.FromResult(new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError) { Content = new StringContent("렌더 실패") })
                : throw new HttpRequestException("연결 실패");
    }

    sealed class HostClients(WebApplicationFactory<Program> host) : IHttpClientFactory
    {
        /// <summary>
        /// The name is ignored; every client comes from the in-process host.
        /// </summary>
        public HttpClient CreateClient(string name) => host.CreateClient();
    }
}
