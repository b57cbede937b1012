/*
 * Starts the real host in memory through WebApplicationFactory<Program> and requests
 * /CustomerSearch. The test expects status 200, the page's Korean labels and the Blazor script
 * tag.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace JalveTec.RxComponents.Tests;

public class HostTests
{
    [Fact]
    public async Task Host_StartsAndServesCustomerSearch()
    {
        using var factory = new WebApplicationFactory<Program>();
        using var client = factory.CreateClient();

        var response = await client.GetAsync("/CustomerSearch");
        // Decoding is needed because ASP.NET Core's default HTML encoder writes Korean text as
        // character entities.
        var html = WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync());

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("검색어", html);
        Assert.Contains("업체코드", html);
        Assert.Contains("_framework/blazor.web.js", html);
    }
}
