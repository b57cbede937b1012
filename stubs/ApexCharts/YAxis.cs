// Stand-in for Blazor-ApexCharts (not served here): only the YAxis type that the chart option classes declare
// (never created or read; the charts draw through the library's own JS). Written from the callers only.
namespace ApexCharts
{
    public class YAxis { }
}
