// Stand-in for the BlazorDownloadFile package (not served here): DownloadFile(fileName, bytes, contentType) makes the
// browser save the bytes as that file, through the module wwwroot/BlazorDownloadFile.js (served as
// _content/Stubs/BlazorDownloadFile.js). Register with services.AddBlazorDownloadFile(). Written from the callers only.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace BlazorDownloadFile
{
    public class DownloadFileResult { }

    public interface IBlazorDownloadFileService
    {
        ValueTask<DownloadFileResult> DownloadFile(string fileName, byte[] bytes, string contentType);
    }

    public class BlazorDownloadFileService(IJSRuntime js) : IBlazorDownloadFileService
    {
        public async ValueTask<DownloadFileResult> DownloadFile(string fileName, byte[] bytes, string contentType)
        {
            await using var module = await js.InvokeAsync<IJSObjectReference>("import", "./_content/Stubs/BlazorDownloadFile.js");
            await module.InvokeVoidAsync("downloadFile", fileName, bytes, contentType);
            return new DownloadFileResult();
        }
    }

    public static class BlazorDownloadFileServiceCollectionExtensions
    {
        public static IServiceCollection AddBlazorDownloadFile(this IServiceCollection services)
            => services.AddScoped<IBlazorDownloadFileService, BlazorDownloadFileService>();
    }
}
