/*
 * Gathers the using directives for the JalveTec.RxComponents namespace. The _Imports class
 * declares an empty protected Execute method and two private injected properties for
 * AppDataService and CommonJSRuntime, and nothing in the class reads them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using MiniExcelLibs;
using System.Net.Http;
using System.Net.Http.Json;
using Telerik.Blazor.Components;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;
using JalveTec.Common;
using JalveTec.Common.Services;
using JalveTec.Services;

namespace JalveTec.RxComponents;

public class _Imports
{
    protected void Execute() { }

    [Inject]
    private AppDataService AppDataSvc { get; set; } = null;

    [Inject]
    private CommonJSRuntime JS { get; set; } = null;
}
