/*
 * Renders each chart component with bUnit and checks the JavaScript interop calls it makes. For
 * each call it checks the function name, the element ID as first argument, and the option, data or
 * range object handed over. That object is often compared by reference with the component's own
 * Option or ItemSource. Several components draw during their first render, some only with IsRender
 * true. The RsAm, column and pie charts draw only when the test calls Render, DataAdd or DataBind.
 * Teardown is checked through the dispose or destroy call each chart records.
 */
using Bunit;
using JalveTec.RsComponent;
using JalveTec.RxComponents.Component;
using Microsoft.AspNetCore.Components;
using Xunit;

namespace JalveTec.RxComponents.Tests.Jobs;

public class ChartJobTests
{
    /// <summary>
    /// Three category labels, built fresh on every call so a test holding its own list can check
    /// that the option keeps that same instance; the Labels.Count of 3 asserted below comes from
    /// here.
    /// </summary>
    private static List<object> Labels() => ["1월", "2월", "3월"];

    /// <summary>
    /// One line series of three points, one per label; the Series.Count of 1 in the option
    /// assertions comes from this.
    /// </summary>
    private static List<RsChartSeries> Series() => [new() { Name = "생산", SeriesType = RsChartSeriesType.Line, Data = [10, 20, 15] }];

    [Fact]
    public async Task J42_RsAmColumnChart_RenderDrawsTheDataAndDestroyRemovesIt()
    {
        using var ctx = new RxTestContext();
        // Only ID is passed, so nothing is drawn yet; the data and range are set on the instance
        // afterwards and read when Render runs.
        var chart = ctx.Render<RsAmColumnChart>(p => p.Add(x => x.ID, "col1")).Instance;
        var data = new List<RsAmColChartDataItem> { new() { ItemName = "A", ItemValue = 3 } };
        chart.Data = data;
        chart.ItemSource.DataRange = new RsAmChartCL { Avg = 5, Lcl = 1, Ucl = 9 };

        // Render records dispose, init with Option, databind with the data and updateDataXRange
        // with the range; the single dispose checked just below comes from Render itself, before
        // any Destroy.
        await chart.Render();

        Assert.Single(ctx.JsCalls("RsAmColChart.dispose"));
        Assert.Equal(["col1", chart.Option], ctx.JsCalls("RsAmColChart.init").Single());
        Assert.Equal(["col1", data], ctx.JsCalls("RsAmColChart.databind").Single());
        Assert.Equal(["col1", chart.ItemSource.DataRange], ctx.JsCalls("RsAmColChart.updateDataXRange").Single());
        await chart.Destroy();
        // Destroy adds a second dispose call whose only argument is the element ID.
        Assert.Equal(["col1"], ctx.JsCalls("RsAmColChart.dispose")[1]);
    }

    [Fact]
    public async Task J43_RsAmLineChart_And_v2_DrawTheDataAndAddLivePoints()
    {
        // The same helper runs the line checks against both line chart types.
        await LineChart<RsAmLineChart>();
        await LineChart<RsAmLineChartv2>();
    }

    /// <summary>
    /// T is known only as IComponent, so parameters go in by attribute name through a render
    /// fragment, and the instance is used through dynamic so one helper can reach Data, Render,
    /// DataAdd, Option and ItemSource on either type.
    /// </summary>
    private static async Task LineChart<T>() where T : IComponent
    {
        using var ctx = new RxTestContext();
        // MaxCount 5 is expected again as the third argument of both databind and dataAdd.
        dynamic chart = ctx.Render<T>(b => { b.OpenComponent<T>(0); b.AddAttribute(1, "ID", "line1"); b.AddAttribute(2, "MaxCount", 5); b.CloseComponent(); }).Instance;
        var data = new List<RsAmColChartDataItem> { new() { ItemName = "A", ItemValue = 3 } };
        chart.Data = data;

        await chart.Render();
        var point = new RsAmColChartDataItem { ItemName = "B", ItemValue = 4 };
        // DataAdd sends the one new point through dataAdd without another databind, as the Single
        // checks below require.
        await chart.DataAdd(point);

        Assert.Equal(["line1", (object)chart.Option], ctx.JsCalls("RsAmColChart.initLine").Single());
        Assert.Equal(["line1", data, 5], ctx.JsCalls("RsAmColChart.databind").Single());
        // Line charts send their range through updateDataYRange, where the column chart uses
        // updateDataXRange.
        Assert.Equal(["line1", (object)chart.ItemSource.DataRange], ctx.JsCalls("RsAmColChart.updateDataYRange").Single());
        Assert.Equal(["line1", point, 5], ctx.JsCalls("RsAmColChart.dataAdd").Single());
        await chart.Destroy();
        // After Destroy two dispose calls are recorded, the same count the column chart test
        // reaches.
        Assert.Equal(2, ctx.JsCalls("RsAmColChart.dispose").Count);
    }

    [Fact]
    public async Task J44_RsChartColumn_DataBindDrawsLabelledValuesAndDestroyRemovesThem()
    {
        using var ctx = new RxTestContext();
        var cut = ctx.Render<RsChartColumn>(p => p.Add(x => x.ID, "c1"));
        var chart = cut.Instance;

        // DataBind runs on the renderer's dispatcher through InvokeAsync and pairs labels with
        // values by position: A with 3 and B with 4.
        await cut.InvokeAsync(() => chart.DataBind(["A", "B"], [3m, 4m]));

        var call = ctx.JsCalls("rsAmColumnChartRender").Single();
        Assert.Equal("c1", call[0]);
        // The payload is the component's own ViewModel, whose Data entries carry Category and
        // Value.
        var sent = Assert.IsType<RsChartColumn.ViewModel>(call[1]);
        Assert.Equal([("A", 3m), ("B", 4m)], sent.Data.Select(d => (d.Category, d.Value)));
        chart.Destroy();
        // Assert.All passes on an empty list, so the count check after it is what proves two
        // dispose calls happened, each with the ID and an empty string.
        Assert.All(ctx.JsCalls("RsAmColChart.dispose"), c => Assert.Equal(["c1", ""], c));
        Assert.Equal(2, ctx.JsCalls("RsAmColChart.dispose").Count);
    }

    [Fact]
    public void J45_RsChartLine_DrawsLabelsSeriesAndOneAxisRangePerSide()
    {
        using var ctx = new RxTestContext();
        var day = new DateTime(2025, 3, 1);
        // Two series sit on the opposite side with Y values 5 to 20 and 2 to 8, one on the normal
        // side with 100 to 300, and one has no data. The expected axes pool the opposite side to
        // min 2 and max 20 for both of its series, keep 100 to 300 on the normal side, and give
        // the empty series no axis: three axes for four series.
        List<RsCompareChartSeries> compare =
        [
            new() { Name = "L1", Opposite = true, Data = [new() { X = day, Y = 5 }, new() { X = day, Y = 20 }] },
            new() { Name = "L2", Opposite = true, Data = [new() { X = day, Y = 2 }, new() { X = day, Y = 8 }] },
            new() { Name = "R1", Data = [new() { X = day, Y = 100 }, new() { X = day, Y = 300 }] },
            new() { Name = "빈 계열" },
        ];
        var objects = new List<object> { "x" };
        // IsRender true makes the chart draw during this first render, so rschartRender is
        // recorded without any explicit call.
        var cut = ctx.Render<RsChartLine>(p => p.Add(x => x.ID, "l1").Add(x => x.IsRender, true).Add(x => x.ChartTitle, "생산량")
            .Add(x => x.Labels, Labels()).Add(x => x.Series, Series()).Add(x => x.CompareSeries, compare).Add(x => x.Objects, objects));

        var call = ctx.JsCalls("rschartRender").Single();
        var option = cut.Instance.Option;
        // Arguments are the ID, the option, the Objects list and the compare series, the last two
        // passed through as the same instances.
        Assert.Equal(["l1", option, objects, compare], call);
        // Height was not passed, so 175px is the component's default; Title comes from ChartTitle.
        Assert.Equal(("생산량", "175px", 3, 1), (option.Title, option.Height, option.Labels.Count, option.Series.Count));
        Assert.Equal([(true, 2m, 20m), (true, 2m, 20m), (false, 100m, 300m)],
            option.Yaxis.Select(a => (a.opposite, a.min.Value, a.max.Value)));
        // Rendering alone also records one rschartDestroy call with the ID and an empty string.
        Assert.Equal(["l1", ""], ctx.JsCalls("rschartDestroy").Single());

        // CompareSeries 없이: 라벨과 계열만 그린다
        ctx.Render<RsChartLine>(p => p.Add(x => x.ID, "l2").Add(x => x.IsRender, true).Add(x => x.Labels, Labels()).Add(x => x.Series, Series()));
        // Only the ID and the fourth argument are kept: without CompareSeries that argument is
        // null.
        Assert.Equal(["l2", null], ctx.JsCalls("rschartRender")[1].Where((_, i) => i == 0 || i == 3));
    }

    [Fact]
    public void J46_RsChartLine2_DrawsWithTheGivenAxisRangeAndDots()
    {
        using var ctx = new RxTestContext();
        // min, max and dotCount are copied onto the option, and the option's single Y axis uses
        // the same bounds on the normal side.
        var cut = ctx.Render<RsChartLine2>(p => p.Add(x => x.ID, "k1").Add(x => x.IsRender, true).Add(x => x.ChartTitle, "KPI")
            .Add(x => x.Labels, Labels()).Add(x => x.Series, Series()).Add(x => x.min, 10m).Add(x => x.max, 90m).Add(x => x.dotCount, 2));

        var option = cut.Instance.Option;
        // The KPI render call carries the option followed by two nulls.
        Assert.Equal(["k1", option, null, null], ctx.JsCalls("rskpichartRender").Single());
        Assert.Equal(("KPI", 10m, 90m, 2, 3), (option.Title, option.Min, option.Max, option.DotCount, option.Labels.Count));
        var axis = Assert.Single(option.Yaxis);
        Assert.Equal((false, 10m, 90m), (axis.opposite, axis.min, axis.max));
        Assert.Single(ctx.JsCalls("rschartDestroy"));
    }

    [Theory]
    [InlineData(typeof(RsChartPareto), "rschartParetoRender")]
    [InlineData(typeof(RsChartParetoV2), "rschartParetoV2Render")]
    public void J47_RsChartPareto_And_V2_DrawCountsRunningShareAndShare(Type type, string render)
    {
        using var ctx = new RxTestContext();
        // The component type comes from the theory data, so it is opened by Type and given its
        // parameters by name.
        ctx.Render(b =>
        {
            b.OpenComponent(0, type);
            b.AddAttribute(1, "ID", "p1");
            b.AddAttribute(2, "Labels", new List<string> { "긁힘", "찍힘", "기타" });
            // Counts 5, 3 and 2 total 10, the base for the share figures below.
            b.AddAttribute(3, "Data", new List<decimal> { 5, 3, 2 });
            b.CloseComponent();
        });

        var call = ctx.JsCalls(render).Single();
        Assert.Equal("p1", call[0]);
        var option = Assert.IsType<RsChartOption>(call[1]);
        Assert.Equal(["긁힘", "찍힘", "기타"], option.Labels);
        // Three series: the counts as a column, then running share and plain share as lines.
        Assert.Equal([("카운트", "column"), ("백분율", "line"), ("점유율", "line")], option.Series.Select(s => (s.Name, s.Type)));
        Assert.Equal([5m, 3m, 2m], option.Series[0].Data);
        // Running share: 5/10 = 50, (5+3)/10 = 80, (5+3+2)/10 = 100.
        Assert.Equal([50m, 80m, 100m], option.Series[1].Data);
        // Plain share of each count: 5/10 = 50, 3/10 = 30, 2/10 = 20.
        Assert.Equal([50m, 30m, 20m], option.Series[2].Data);
        Assert.Equal(["p1", ""], ctx.JsCalls("rschartDestroy").Single());
    }

    [Fact]
    public void J48_RsChartPareto2_SendsTheAddedItemsInOrder()
    {
        using var ctx = new RxTestContext();
        var cut = ctx.Render<RsChartPareto2>(p => p.Add(x => x.ID, "w16"));
        // AddData only collects items; nothing new is sent until DataBind.
        cut.Instance.AddData("1라인", 7);
        cut.Instance.AddData("2라인", 4);

        cut.Instance.DataBind();

        var calls = ctx.JsCalls("KTChartsWidget16.databind");
        Assert.Equal(2, calls.Count); // 첫 렌더에서 한 번(빈 목록), DataBind에서 한 번
        Assert.Equal("w16", calls[1][0]);
        // The second call carries the items as an ItemViewModel array in the order they were
        // added.
        var items = Assert.IsType<RsChartPareto2.ItemViewModel[]>(calls[1][1]);
        Assert.Equal([("1라인", 7), ("2라인", 4)], items.Select(i => (i.Title, i.Count)));
    }

    [Fact]
    public async Task J49_RsChartPie_DataBindDrawsTheSlicesAndDestroyRemovesThem()
    {
        using var ctx = new RxTestContext();
        var cut = ctx.Render<RsChartPie>(p => p.Add(x => x.ID, "pie1"));
        var chart = cut.Instance;

        await cut.InvokeAsync(() => chart.DataBind(["양품", "불량"], [90m, 10m]));

        var call = ctx.JsCalls("rsAmPieChartRender").Single();
        // The pie render call receives the component's ItemSource itself, whose Type is pie.
        Assert.Equal(["pie1", chart.ItemSource], call);
        Assert.Equal("pie", chart.ItemSource.Type);
        Assert.Equal([("양품", 90m), ("불량", 10m)], chart.ItemSource.Data.Select(d => (d.Category, d.Value)));
        chart.Destroy();
        // Pie teardown also goes through RsAmColChart.dispose and leaves two calls.
        Assert.Equal(2, ctx.JsCalls("RsAmColChart.dispose").Count);
    }

    [Fact]
    public void J50_RsChartSingleLine_DrawsTheLabelsAndSeries()
    {
        using var ctx = new RxTestContext();
        // Labels and series are kept so Assert.Same can show the option holds these instances
        // rather than copies.
        var labels = Labels();
        var series = Series();
        var cut = ctx.Render<RsChartSingleLine>(p => p.Add(x => x.ID, "s1").Add(x => x.IsRender, true).Add(x => x.ChartTitle, "온도")
            .Add(x => x.Height, "200px").Add(x => x.Labels, labels).Add(x => x.Series, series));

        var option = cut.Instance.Option;
        Assert.Equal(["s1", option], ctx.JsCalls("rsSinglechartRender").Single());
        // An explicit Height replaces the 175px default seen in the line chart test.
        Assert.Equal(("온도", "200px"), (option.Title, option.Height));
        Assert.Same(labels, option.Labels);
        Assert.Same(series, option.Series);
        Assert.Equal(["s1", ""], ctx.JsCalls("rschartDestroy").Single());
    }

    [Fact]
    public void J51_RsChartTimeline_And_2_DrawTheItemsOverWholeHours()
    {
        using var ctx = new RxTestContext();
        // MinDate at 14:37 and MaxDate at 18:05 are widened to whole hours: the range is expected
        // to start at 14:00:00 and end at 18:59:59.
        var min = new DateTime(2025, 3, 9, 14, 37, 0);
        var max = new DateTime(2025, 3, 9, 18, 5, 0);
        // The first component takes its dates as strings with a Status flag; the second takes
        // DateTime values with a WorkStatus text.
        var one = ctx.Render<RsChartTimeline>(p => p.Add(x => x.ID, "t1").Add(x => x.MinDate, min).Add(x => x.MaxDate, max)
            .Add(x => x.Data, [new() { Name = "설비1", FrDate = "2025-03-09 15:00", ToDate = "2025-03-09 16:00", Status = true }]));
        var two = ctx.Render<RsChartTimeline2>(p => p.Add(x => x.ID, "t2").Add(x => x.MinDate, min).Add(x => x.MaxDate, max)
            .Add(x => x.Data, [new() { Name = "설비2", FrDate = min, ToDate = max, WorkStatus = "RUN" }]));

        Assert.Equal(["t1", one.Instance.ItemSource], ctx.JsCalls("rschartTimelineRender").Last());
        Assert.Equal(["t2", two.Instance.ItemSource], ctx.JsCalls("rschartTimelineRenderV2").Last());
        Assert.Equal(("2025-03-09 14:00:00", "2025-03-09 18:59:59"), (one.Instance.ItemSource.Min, one.Instance.ItemSource.Max));
        Assert.Equal(("2025-03-09 14:00:00", "2025-03-09 18:59:59"), (two.Instance.ItemSource.Min, two.Instance.ItemSource.Max));
        Assert.Equal("설비1", Assert.Single(one.Instance.ItemSource.Items).Name);

        // The draw count taken here lets the checks below show that Destroy and renders with null
        // Data add no draw calls.
        var drawn = ctx.JsCalls("rschartTimelineRender").Count;
        // Destroy records an rschartDestroy call with the ID and an empty string.
        one.Instance.Destroy();
        Assert.Equal(["t1", ""], ctx.JsCalls("rschartDestroy").Last());
        Assert.Equal(drawn, ctx.JsCalls("rschartTimelineRender").Count);

        // 데이터가 아직 없을 때(null): 빈 목록으로 두고 그리지 않는다
        Assert.Empty(ctx.Render<RsChartTimeline>(p => p.Add(x => x.ID, "t3").Add(x => x.Data, null)).Instance.Data);
        Assert.Empty(ctx.Render<RsChartTimeline2>(p => p.Add(x => x.ID, "t4").Add(x => x.Data, null)).Instance.Data);
        Assert.Equal(drawn, ctx.JsCalls("rschartTimelineRender").Count);
    }

    [Fact]
    public void J52_RsControlChart_DrawsTheSeriesWithControlLimits()
    {
        using var ctx = new RxTestContext();
        // UCL 1.2 and LCL 0.8 are copied onto the option next to the title and labels.
        var cut = ctx.Render<RsControlChart>(p => p.Add(x => x.ID, "cc1").Add(x => x.IsRender, true).Add(x => x.ChartTitle, "두께")
            .Add(x => x.Labels, Labels()).Add(x => x.Series, Series()).Add(x => x.UCL, 1.2m).Add(x => x.LCL, 0.8m));

        var option = cut.Instance.Option;
        Assert.Equal(["cc1", option], ctx.JsCalls("rsControlchartRender").Single());
        Assert.Equal(("두께", 1.2m, 0.8m, 3), (option.Title, option.UCL, option.LCL, option.Labels.Count));
        Assert.Equal(["cc1", ""], ctx.JsCalls("rschartDestroy").Single());
    }
}
