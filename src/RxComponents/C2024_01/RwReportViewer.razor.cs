/*
 * Shows a report inside a popup window and offers it for download or printing. The report is
 * produced by posting ItemSource as JSON to a server endpoint, and the returned file bytes are
 * Base64-encoded for JavaScript functions that show, print or download them. Show opens the
 * window, and the window's OnOpen callback runs Window_Open, which turns on a loading spinner,
 * loads the PDF into this instance's iframe, then hides the spinner. The print flag set by Show
 * carries across that asynchronous open. Print and Download can be called directly without opening
 * the window.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using JalveTec.Common.AppCommon;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Services;

namespace JalveTec.RxComponents.C2024_01;

public class RwReportViewer : ComponentBase
{
    // Value that is specified in the <iframe id> attribute
    private string _frmae_id = $"_rw_viewer_frame{Guid.NewGuid().ToString("N")}";
    /// <summary>
    /// While true, the render shows the loading markup and hides the iframe's container; only
    /// Window_Open sets it.
    /// </summary>
    private bool _loading = false;
    /// <summary>
    /// Set by Show before the window opens and read later by Window_Open, which passes it to
    /// rwReportViewer_show and uses it to decide whether to print.
    /// </summary>
    private bool _print = false;
    [Inject] private IHttpClientFactory HttpClientFactory { get; set; } = null;
    [Inject] private NavigationManager Navigation { get; set; } = null;
    [Inject] private IJSRuntime JS { get; set; } = null;
    [Inject] private HttpClient Http { get; set; } = null;
    [Inject] private AppDataService AppDataSvc { get; set; } = null;
    [Inject] private BlazorDownloadFile.IBlazorDownloadFileService DownFileService { get; set; } = null;
    [Inject] protected NavigationManager NavManager { get; set; } = null;
    [Inject] private IKTTheme KTTheme { get; set; } = null;
    [Parameter] public JalveTecReportModel ItemSource { get; set; }
    [Parameter] public string Title { get; set; }
    [Parameter] public int Width { get; set; } = 1000;
    [Parameter] public int Height { get; set; } = 800;

    /// <summary>
    /// Filled by the reference capture when the component renders, so it is null until the first
    /// render and Show fails before then.
    /// </summary>
    RwWindow window;

    /// <summary>
    /// Returns false after an alert when there is no report name or the fetch failed. It returns
    /// true only after the PDF has been handed to the iframe with the current print flag.
    /// </summary>
    private async Task<bool> ExportPdf()
    {
        if (ItemSource == null || string.IsNullOrEmpty(ItemSource.ReportName))
        {
            await JS.InvokeVoidAsync("alert", "Report name is required.");
            return false;
        }

        try
        {
            string rpt_content = await GetReportContent(export_type: "pdf");
            if (rpt_content == null) return false;
            await JS.InvokeVoidAsync("rwReportViewer_show", _frmae_id, rpt_content, _print);
            return true;
        }
        catch (Exception e)
        {
            await JS.InvokeVoidAsync("alert", $"Error: {e.Message}");
            throw;
        }
    }
    /// <summary>
    /// Same flow as ExportPdf, but it requests the xlsx export and passes that content to the
    /// iframe function.
    /// </summary>
    private async Task<bool> ExportXlsx()
    {
        if (ItemSource == null || string.IsNullOrEmpty(ItemSource.ReportName))
        {
            await JS.InvokeVoidAsync("alert", "Report name is required.");
            return false;
        }

        try
        {
            string rpt_content = await GetReportContent(export_type: "xlsx");
            if (rpt_content == null) return false;
            await JS.InvokeVoidAsync("rwReportViewer_show", _frmae_id, rpt_content, _print);
            return true;
        }
        catch (Exception e)
        {
            await JS.InvokeVoidAsync("alert", $"Error: {e.Message}");
            throw;
        }
    }
    /// <summary>
    /// Returns the exported file as Base64, or null when there is no report name or the request
    /// fails. Failures are alerted here, so callers only need the null check.
    /// </summary>
    private async Task<string> GetReportContent(string export_type = "pdf")
    {
        if (ItemSource == null || string.IsNullOrEmpty(ItemSource.ReportName))
        {
            return null;
        }

        try
        {
            string baseUrl = Navigation.BaseUri;

            var client = HttpClientFactory.CreateClient();
            // Only the exact value "pdf" selects the PDF endpoint; any other value, such as
            // "xlsx", posts to the xlsx endpoint. The path is appended to the base URI, which ends
            // in a slash.
            string api_url = (export_type == "pdf" ? baseUrl + "api/reports2/export-pdf" : baseUrl + "api/reports2/export-xlsx");

            // The whole ItemSource model is the request body, so the server receives every
            // property the caller set on it.
            var response = await client.PostAsJsonAsync(api_url, ItemSource);
            if (response.IsSuccessStatusCode)
            {
                var pdfData = await response.Content.ReadAsByteArrayAsync();
                // Base64 turns each 3 bytes into 4 characters, so a 3000-byte file becomes a
                // 4000-character string for the JavaScript call.
                return Convert.ToBase64String(pdfData);
            }
            else
            {
                var errorMessage = await response.Content.ReadAsStringAsync();
                await JS.InvokeVoidAsync("alert", $"Failed to load report: {errorMessage}");
            }
        }
        catch (Exception e)
        {
            // A failed request is alerted like a non-success status, and the callers report false.
            await JS.InvokeVoidAsync("alert", $"Error: {e.Message}");
            return null;
        }
        // Reached only after a non-success status has been alerted; callers then report false.
        return null;
    }

    /// <summary>
    /// Builds the window with the given title and size, an Excel download button in its toolbar,
    /// and an iframe as its body. This runs again on each StateHasChanged, which is how _loading
    /// toggles the spinner.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<RwWindow>(0);
        __builder.AddComponentParameter(1, "Title", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Title));
        __builder.AddComponentParameter(2, "OnOpen", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Window_Open)));
        __builder.AddComponentParameter(3, "Width", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Width));
        __builder.AddComponentParameter(4, "Height", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Height));
        __builder.AddAttribute(5, "ToolContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenElement(6, "div");
            __builder2.AddAttribute(7, "class", "btn btn-min btn-active-secondary pt-3");
            __builder2.AddAttribute(8, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
            {
                // The toolbar button always downloads xlsx, whatever was shown in the iframe.
                await Download("xlsx");
            }));
            __builder2.AddContent(9, "ExcelDownload");
            __builder2.CloseElement();
        }
        ));
        __builder.AddAttribute(10, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            // The spinner is added only while loading and sits beside the iframe container rather
            // than replacing it.
            if (_loading)
            {
                __builder2.AddMarkupContent(11, "<div class=\"loading-container\"><div class=\"spinner\"></div>\r\n                    <span class=\"loading-text\">문서 생성 중입니다.</span></div>");
            }
            __builder2.OpenElement(12, "div");
            // The d-none class only hides the container, so the iframe stays in the DOM and its id
            // stays available to the JavaScript calls.
            __builder2.AddAttribute(13, "class", $"h-100 overflow-hidden {(_loading ? "d-none" : "")}");
            __builder2.OpenElement(14, "iframe");
            __builder2.AddAttribute(15, "id", _frmae_id);
            __builder2.AddAttribute(16, "style", "width:100%;height:100%");
            __builder2.AddAttribute(17, "frameborder", "0");
            __builder2.AddAttribute(18, "onload", _print ? "alert(this); console.log(this)" : "");
            __builder2.CloseElement();
            __builder2.CloseElement();
        }
        ));
        // Keeps the rendered window so that Show can call Open on it.
        __builder.AddComponentReferenceCapture(19, (__value) => { window = (RwWindow)__value; });
        __builder.CloseComponent();
        __builder.AddMarkupContent(20, "\r\n");
        __builder.AddMarkupContent(21, @"<style>

    /* 로딩 박스 스타일 */
    .loading-container {
        position: fixed;
        top: 50%;
        left: 50%;
        transform: translate(-50%, -50%); /* 중앙 정렬 */
        display: flex;
        align-items: center;
        justify-content: center;
        background-color: rgba(255, 255, 255, 0.9); /* 배경 색상 */
        padding: 30px 50px;
        border-radius: 20px;
        box-shadow: 0 8px 20px rgba(0, 0, 0, 0.2);
        font-size: 20px;
        color: #333;
    }
    /* 로딩 텍스트 스타일 */
    .loading-text {
        font-size: 22px;
        font-weight: 600;
        margin-left: 15px;
        color: #4e6ef2;
        letter-spacing: 0.5px;
    }
    /* 스피너 스타일 */
    .spinner {
        border: 5px solid rgba(255, 255, 255, 0.3);
        border-top: 5px solid #4e6ef2;
        border-radius: 50%;
        width: 50px;
        height: 50px;
        animation: spin 1s linear infinite;
        transition: transform 1s linear;
    }

    /* 로딩 박스가 나타날 때 */
    .loading-container.show {
        transform: scale(1);
        opacity: 1;
    }

</style>");
    }

    /// <summary>
    /// Runs each time the window opens, so every opening fetches the report again.
    /// </summary>
    private async Task Window_Open()
    {
        try
        {
            _loading = true;
            // Re-renders before the request so the spinner appears while the export is running.
            await InvokeAsync(StateHasChanged);
            await Task.Delay(100); // 로딩 효과 UI적용

            // A false result means the failure was already alerted, so the loading state is simply
            // cleared.
            bool shown = await ExportPdf();

            _loading = false;
            await InvokeAsync(StateHasChanged);

            // A report that failed to load is not printed.
            if (_print && shown)
                await JS.InvokeVoidAsync("rwReportViewer_print", _frmae_id);
        }
        catch (Exception e)
        {
            await JS.InvokeVoidAsync("alert", $"Error: {e.Message}");
            throw;
        }
        finally
        {
            // Clears the flag even when the export throws, so the next render does not leave the
            // spinner showing.
            _loading = false;
        }
    }
    /// <summary>
    /// The print flag must be stored before Open, because the loading and printing happen later in
    /// Window_Open.
    /// </summary>
    public async Task Show(bool print = false)
    {
        try
        {
            _print = print;
            window.Open();
        }
        catch (Exception e)
        {
            await JS.InvokeVoidAsync("alert", $"Error: {e.Message}");
            throw;
        }
    }
    /// <summary>
    /// Loads the PDF into the iframe with the print argument set to true, whatever _print holds,
    /// and does not open the window.
    /// </summary>
    public async Task<bool> Print()
    {
        try
        {
            if (ItemSource == null || string.IsNullOrEmpty(ItemSource.ReportName))
            {
                await JS.InvokeVoidAsync("alert", "Report name is required.");
                return false;
            }

            try
            {
                string rpt_content = await GetReportContent(export_type: "pdf");
                if (rpt_content == null) return false;
                await JS.InvokeVoidAsync("rwReportViewer_show", _frmae_id, rpt_content, true);
                return true;
            }
            catch (Exception e)
            {
                await JS.InvokeVoidAsync("alert", $"Error: {e.Message}");
                throw;
            }
        }
        catch (Exception e)
        {
            await JS.InvokeVoidAsync("alert", $"Error: {e.Message}");
            throw;
        }
    }
    /// <summary>
    /// Fetches the export of the given type and has the browser save it, without touching the
    /// iframe.
    /// </summary>
    public async Task<bool> Download(string type = "pdf")
    {
        try
        {
            if (ItemSource == null || string.IsNullOrEmpty(ItemSource.ReportName))
            {
                await JS.InvokeVoidAsync("alert", "Report name is required.");
                return false;
            }

            try
            {
                string rpt_content = await GetReportContent(export_type: type);
                if (rpt_content == null) return false;
                // The file name is the title plus the type, so Title "Sales" with type "xlsx"
                // saves as "Sales.xlsx".
                await JS.InvokeVoidAsync("rwReportViewer_download", $"{Title}.{type}", rpt_content);
                return true;
            }
            catch (Exception e)
            {
                await JS.InvokeVoidAsync("alert", $"Error: {e.Message}");
                throw;
            }
        }
        catch (Exception e)
        {
            await JS.InvokeVoidAsync("alert", $"Error: {e.Message}");
            throw;
        }
    }
}
