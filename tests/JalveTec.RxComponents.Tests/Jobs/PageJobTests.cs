/*
 * Exercises page-level components in bUnit through a shared RxTestContext: a customer search, an
 * item search popup, an item selection combo, the menu-right check in BasePageProcess, and a few
 * fixed-markup components. Each test renders a component, acts through DOM events or public
 * methods run with InvokeAsync, then waits with RxTestContext.Until or WaitForAssertion, because
 * the data behind these components loads asynchronously. J58 and J61 read a live database, so they
 * rely on seeded rows: a customer C0002 named 대성정밀, and a user 2 who is expected to lack the right
 * to menu BS010.
 */
using Bunit;
using JalveTec.Common.AppCommon;
using JalveTec.RxComponents.C2024_01;
using JalveTec.RxComponents.Component;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using RxMES.Core.Model.Base;
using RxMES.Core.Model.BS;
using RxMES.Core.Model.MM;
using Xunit;

namespace JalveTec.RxComponents.Tests.Jobs;

public class PageJobTests
{
    /// <summary>
    /// A search page opened with a SetItem callback hands the clicked customer to the caller; one
    /// opened without it only clears its search word.
    /// </summary>
    [Fact]
    public async Task J58_CustomerSearch_EnterLoadsCustomersAndARowClickHandsOneToSetItem()
    {
        using var ctx = new RxTestContext();
        // Declared as object so that IsType checks the runtime type the component passes to
        // SetItem, not just that a value arrived.
        object chosen = null;
        var cut = ctx.Render<CustomerSearch>(p => p.Add(x => x.SetItem, c => chosen = c));
        // No rows before the first search proves the rows below come from the Enter key and not
        // from the first render.
        Assert.Empty(cut.FindAll("tbody tr.k-master-row"));

        // The Enter keydown on the second span inside div.mb-3 is what starts the query.
        await cut.Find("div.mb-3 > span:nth-of-type(2)").KeyDownAsync(new KeyboardEventArgs { Key = "Enter", Code = "Enter" });

        // Polls until the database rows appear, since the search completes after the key handler
        // returns.
        await RxTestContext.Until(() => cut.FindAll("tbody tr.k-master-row").Any(r => r.TextContent.Contains("대성정밀")));
        var rows = cut.FindAll("tbody tr.k-master-row");
        // The customer table is shared data, so only a lower bound on the row count is checked.
        Assert.True(rows.Count >= 5);
        await rows.First(r => r.TextContent.Contains("대성정밀")).ClickAsync(new());
        // Clicking the 대성정밀 row must give SetItem the Customer whose code is C0002.
        cut.WaitForAssertion(() => Assert.Equal("C0002", Assert.IsType<Customer>(chosen).CustCode));

        // 경로로 열린 페이지에는 SetItem 이 없다: 행 클릭은 검색어만 비운다
        var page = ctx.Render<CustomerSearch>(p => p.Add(x => x.SearchWord, "대성"));
        // This instance starts with SearchWord "대성" and has no SetItem, so the same
        // Enter-then-click path takes the other branch.
        await page.Find("div.mb-3 > span:nth-of-type(2)").KeyDownAsync(new KeyboardEventArgs { Key = "Enter", Code = "Enter" });
        await RxTestContext.Until(() => page.FindAll("tbody tr.k-master-row").Any(r => r.TextContent.Contains("대성정밀")));
        await page.FindAll("tbody tr.k-master-row").First(r => r.TextContent.Contains("대성정밀")).ClickAsync(new());
        // Read through page.Instance: the component overwrites its own parameter value "대성" with
        // an empty string.
        page.WaitForAssertion(() => Assert.Equal("", page.Instance.SearchWord));
    }

    /// <summary>
    /// The popup opens as a dialog titled 품목 선택, lists items matching the word, closes on a row
    /// click, and searches again when reopened.
    /// </summary>
    [Fact]
    public async Task J59_SearchPopup_ShowsMatchingItemsAndARowClickHandsOneToSetItemAndCloses()
    {
        using var ctx = new RxTestContext();
        object chosen = null;
        var cut = ctx.Render<SearchPopup>(p => p.Add(x => x.SetItem, i => chosen = i));

        await cut.InvokeAsync(cut.Instance.Show);
        // With only a search word, "볼트" is expected to match exactly FG-1001 and FG-1002, listed
        // by item code in the first cell.
        await cut.InvokeAsync(() => cut.Instance.DataBinding("볼트"));

        Assert.Contains("품목 선택", cut.Find("[role=dialog]").TextContent);
        var rows = cut.FindAll("tbody tr.k-master-row");
        Assert.Equal(["FG-1001", "FG-1002"], rows.Select(r => r.Children[0].TextContent.Trim()));
        // The second row is FG-1002, whose name must be 볼트 M8 when it reaches SetItem.
        await rows[1].ClickAsync(new());
        // Choosing a row removes the dialog from the markup rather than just hiding it.
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("[role=dialog]")));
        Assert.Equal("볼트 M8", Assert.IsType<ItemMaster>(chosen).ItemName);

        // 다시 열면 새 검색어와 필드로 다시 찾는다
        await cut.InvokeAsync(cut.Instance.Show);
        // The second argument names the field to search, so "RM-300" matches item codes RM-3001
        // and RM-3002, and the old 볼트 rows are gone.
        await cut.InvokeAsync(() => cut.Instance.DataBinding("RM-300", "ItemCode"));
        Assert.Equal(["RM-3001", "RM-3002"], cut.FindAll("tbody tr.k-master-row").Select(r => r.Children[0].TextContent.Trim()));
    }

    [Fact]
    public async Task J60_SelectItem_OffersItemsFromTheDatabaseAndBindsTheAmountBoxes()
    {
        using var ctx = new RxTestContext();
        var cut = ctx.Render<SelectItem>();

        await Task.Delay(1000); // 사용자가 목록을 열기 전에 품목을 읽을 시간
        // The list opens on MouseDown of the ▾ button, not on a click.
        await cut.FindAll("span.searchCombo2 button").Single(b => b.TextContent == "▾").MouseDownAsync(new());
        Assert.Contains("볼트 M8", cut.FindAll("span.searchCombo2 li").Select(li => li.TextContent));
        // 구형 철판 must not be offered even though the list is filled from the database.
        Assert.DoesNotContain("구형 철판", cut.FindAll("span.searchCombo2 li").Select(li => li.TextContent));
        await cut.FindAll("span.searchCombo2 li").First(li => li.TextContent == "볼트 M8").MouseDownAsync(new());
        // Picking an entry writes its name into the combo's input.
        Assert.Equal("볼트 M8", cut.Find("span.searchCombo2 input").GetAttribute("value"));

        // The three decimal boxes are, in order, quantity, unit price and price.
        var boxes = cut.FindAll("input[inputmode=decimal]");
        await boxes[0].ChangeAsync(new() { Value = "3" });
        // Each box is looked up again after the previous change, because the change re-renders the
        // component.
        await cut.FindAll("input[inputmode=decimal]")[1].ChangeAsync(new() { Value = "150" });
        await cut.FindAll("input[inputmode=decimal]")[2].ChangeAsync(new() { Value = "450" });

        // Price is typed as 450 rather than computed from 3 × 150, so this checks the two-way
        // binding of each box only.
        Assert.Equal((3m, 150m, 450m), (cut.Instance.ItemsSource.Qty, cut.Instance.ItemsSource.UnitPrice, cut.Instance.ItemsSource.Price));
    }

    /// <summary>
    /// A user without the right to the menu is sent to /403, one Fail row is logged, and the host
    /// actually serves that page.
    /// </summary>
    [Fact]
    public async Task J61_BasePageProcess_SendsAUserWithoutTheMenuRightTo403AndLogsIt()
    {
        using var ctx = new RxTestContext();
        ctx.AppData.LoginInfo = new UsersV2 { UserID = 2, LoginID = "guest", UserName = "손님" };
        // The event log keeps rows from earlier runs, so the test counts a baseline and checks the
        // increase.
        var before = await FailLogs(2);

        ctx.Render<BasePageProcess>(p => p.Add(x => x.MenuCode, "BS010"));

        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        await RxTestContext.Until(() => nav.Uri.EndsWith("/403"));
        Assert.Equal("http://localhost/403", nav.Uri);
        // The log row is written asynchronously, so the count is polled until it rises.
        await RxTestContext.Until(async () => await FailLogs(2) > before);
        Assert.Equal(before + 1, await FailLogs(2));

        // 호스트의 /403 페이지
        using var host = new Microsoft.AspNetCore.Mvc.Testing.WebApplicationFactory<Program>();
        // WebApplicationFactory runs the host in memory, so the real /403 route is requested
        // rather than a rendered component.
        var page = await host.CreateClient().GetAsync("/403");
        Assert.Equal(System.Net.HttpStatusCode.OK, page.StatusCode);
        // The body is HTML-decoded so that Korean text emitted as character entities still
        // matches.
        Assert.Contains("이 페이지를 볼 권한이 없습니다.", System.Net.WebUtility.HtmlDecode(await page.Content.ReadAsStringAsync()));
    }

    /// <summary>
    /// Component1 renders a fixed table of five header cells and six data cells, two components
    /// render only a heading, and RwDataGridTest renders nothing.
    /// </summary>
    [Fact]
    public void J69_FixedMarkupComponents_RenderTheirMarkup()
    {
        using var ctx = new RxTestContext();

        var one = ctx.Render<Component1>();
        Assert.Contains("This component is defined in the", one.Find("div.my-component").TextContent);
        Assert.Equal(["t1", "t2", "t3", "t4", "t5"], one.FindAll("th").Select(th => th.TextContent));
        Assert.Equal(6, one.FindAll("td").Count);
        ctx.Render<RsRadio>().MarkupMatches("<h3>RsRadio</h3>");
        ctx.Render<RwTinyMce>().MarkupMatches("<h3>RwTinyMce</h3>");
        Assert.Equal("", ctx.Render<RwDataGridTest>().Markup.Trim());
    }

    /// <summary>The user's access-failure rows for the menu 기준정보 > 거래처 조회 in the event log.</summary>
    internal static async Task<long> FailLogs(int userId) => Convert.ToInt64(await AppCommon.CreateDac().ExecuteScalarAsync(
        "SELECT COUNT(*) FROM `BASE_EventLog` WHERE `UserID` = @UserID AND `EventType` = 'Fail' AND `Message` LIKE '기준정보 > 거래처 조회 %'",
        new Dictionary<string, object> { ["@UserID"] = userId }));
}
