namespace JalveTec.Services
{
    /// <summary>
    /// 리포트 요청 (api/reports2/export-pdf|export-xlsx 에 JSON으로 보냄).
    /// </summary>
    public class JalveTecReportModel
    {
        public string ReportName { get; set; }
    }
}
