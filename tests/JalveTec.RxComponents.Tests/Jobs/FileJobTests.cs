using Bunit;
using JalveTec.Common.AppCommon;
using JalveTec.RxComponents.C2024_01;
using JalveTec.RxComponents.Component;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Xunit;

namespace JalveTec.RxComponents.Tests.Jobs;

/// <summary>업로드는 테스트마다 새 임시 폴더(UploadPath, AppCommon.UploadImgPath)에 쓰고, 끝나면 지운다.</summary>
public sealed class FileJobTests : IDisposable
{
    readonly string dir = Directory.CreateTempSubdirectory("rx-upload-").FullName;
    // 1x1 PNG
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

    public FileJobTests() => AppCommon.UploadImgPath = AppCommon.UnsafeUploadPath = dir;

    public void Dispose() => Directory.Delete(dir, true);

    string[] Stored() => Directory.GetFiles(dir).Select(Path.GetFileName).Order().ToArray();

    [Fact]
    public async Task J39_RwFileUpload_WritesListsPreviewsRemovesDownloadsAndSaves()
    {
        using var ctx = new RxTestContext();
        var module = ctx.JSInterop.SetupModule("./_content/Stubs/BlazorDownloadFile.js");
        var changed = 0;
        var cut = ctx.Render<RwFileUpload>(p => p.Add(x => x.UploadPath, dir).Add(x => x.MaxFiles, 3)
            .Add(x => x.OnChanged, EventCallback.Factory.Create(this, () => changed++)));

        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("작업 지시", "지시서.txt", contentType: "text/plain"),
            InputFileContent.CreateFromBinary(Png, "사진.png", contentType: "image/png"));
        var files = cut.Instance.RemoveFileList;
        Assert.Equal(1, changed);
        Assert.Equal(files.Select(f => f.ServerFileName).Order(), Stored());
        Assert.Equal(["지시서.txt", "사진.png"], cut.FindAll(".dock-content span.text-truncate").Select(s => s.TextContent));
        Assert.Equal("data:image;base64," + Convert.ToBase64String(Png), cut.Find("img.rw-fileupload-image-container").GetAttribute("src"));
        Assert.Single(cut.FindAll("span:contains('파일업로드')"));

        await cut.FindAll(".dock-content.cursor-pointer")[0].ClickAsync(new());
        var download = module.Invocations["downloadFile"].Single().Arguments;
        Assert.Equal(("지시서.txt", "작업 지시", "text/plain"), (download[0], System.Text.Encoding.UTF8.GetString((byte[])download[1]), download[2]));
        await cut.InvokeAsync(() => cut.Instance.ApiDownloadFile(files[1]));
        var url = (string)ctx.JsCalls("open").Single()[0];
        Assert.Equal(Path.Combine(dir, files[1].ServerFileName), AppCommon.FileDownloadRegistry[url["/api/download/".Length..]].ServerFilePath);

        await cut.FindAll(".fa-xmark")[1].ParentElement.ParentElement.ClickAsync(new());
        Assert.Equal(["지시서.txt"], files.Select(f => f.Name));
        Assert.Single(Stored());

        var page = "T" + Guid.NewGuid().ToString("N")[..12];
        await cut.InvokeAsync(() => cut.Instance.Save(page, 7, "첨부", AppCommon.CreateDac()));
        var dac = AppCommon.CreateDac();
        var p = new Dictionary<string, object> { ["@p"] = page };
        Assert.Equal("지시서.txt", await dac.ExecuteScalarAsync("SELECT `Name` FROM `BS_FileUploadManager` WHERE `PageNo` = @p AND `TargetID` = 7 AND `IsCompleted` = 1", p));
        await dac.ExecuteNonQueryAsync("DELETE FROM `BS_FileUploadManager` WHERE `PageNo` = @p", p);

        // 저장한 파일은 남고, 저장하지 않은 새 파일은 컴포넌트가 사라질 때 지운다
        var saved = files[0].ServerFileName;
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("임시", "임시.txt"));
        Assert.Equal(2, Stored().Length);
        await ctx.Renderer.DisposeComponents();
        Assert.Equal([saved], Stored());
    }
}
