/*
 * Covers rules for chart and calendar components. The Pareto theory renders each Pareto variant
 * with counts that add up to zero. It then inspects the JS interop calls recorded by the test
 * context: there should be no render call and exactly one destroy call. The calendar theory calls
 * the date-change method directly and checks what the component passes to OnSearchDateChanged.
 */
using Bunit;
using JalveTec.RxComponents.C2024_01;
using JalveTec.RxComponents.Component;
using Xunit;

namespace JalveTec.RxComponents.Tests.Rules;

public class ChartRuleTests
{
    [Theory]
    [InlineData(typeof(RsChartPareto), "rschartParetoRender")]
    [InlineData(typeof(RsChartParetoV2), "rschartParetoV2Render")]
    public void Pareto_RemovesTheChartAndDrawsNothingWhenTheCountsSumToZero(Type type, string render)
    {
        using var ctx = new RxTestContext();
        ctx.Render(b =>
        {
            b.OpenComponent(0, type);
            b.AddAttribute(1, "ID", "p0");
            b.AddAttribute(2, "Labels", new List<string> { "긁힘", "찍힘" });
            b.AddAttribute(3, "Data", new List<decimal> { 0, 0 });
            b.CloseComponent();
        });

        Assert.Empty(ctx.JsCalls(render));
        // The destroy call must receive exactly two arguments: the chart ID and an empty string.
        Assert.Equal(["p0", ""], ctx.JsCalls("rschartDestroy").Single());
    }

    /// <summary>
    /// A visible first day of "2025-03-01" is reported unchanged. "2025-02-23" is reported as
    /// "2025-03-23", the same day one month later. Text that is not a date is reported as null.
    /// </summary>
    [Theory]
    [InlineData("2025-03-01", "2025-03-01")]
    [InlineData("2025-02-23", "2025-03-23")]
    [InlineData("달력", null)]
    public async Task RwCalendar_ReportsADateInTheShownMonthFromItsFirstVisibleDay(string firstVisible, string reported)
    {
        using var ctx = new RxTestContext();
        // The starting value matches none of the expected results, so a null case only passes if
        // the callback really ran.
        var month = "없음";
        var cut = ctx.Render<RwCalendar>(p => p.Add(x => x.OnSearchDateChanged, (string d) => month = d));

        await cut.InvokeAsync(() => cut.Instance.OnSearchDateChanaged(firstVisible));

        Assert.Equal(reported, month);
    }
}
