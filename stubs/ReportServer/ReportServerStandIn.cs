// Stand-in for the report server that RwReportViewer posts its JalveTecReportModel to (api/reports2/export-pdf and
// api/reports2/export-xlsx). A plain stand-in, not a report renderer: it answers with a one-page PDF / a one-sheet xlsx
// (MiniExcel) listing the posted model's fields and values. The host maps it with app.MapReportServerStandIn().
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using MiniExcelLibs;

namespace ReportServer
{
    public static class ReportServerStandIn
    {
        public static IEndpointRouteBuilder MapReportServerStandIn(this IEndpointRouteBuilder app)
        {
            app.MapPost("api/reports2/export-pdf", (JsonElement model) => Results.Bytes(Pdf(Fields(model)), "application/pdf"));
            app.MapPost("api/reports2/export-xlsx", (JsonElement model) =>
            {
                var stream = new MemoryStream();
                stream.SaveAs(Fields(model).Select(f => new Dictionary<string, object> { ["Field"] = f.Name, ["Value"] = f.Value }), excelType: ExcelType.XLSX);
                return Results.Bytes(stream.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
            });
            return app;
        }

        /// <summary>The model's top-level fields (the body is the model as JSON; the type lives in the library).</summary>
        private static List<(string Name, string Value)> Fields(JsonElement model) => model.ValueKind != JsonValueKind.Object ? new()
            : model.EnumerateObject().Select(p => (p.Name, p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText())).ToList();

        /// <summary>
        /// A PDF 1.4 of one A4 page, one "name: value" line a field, in the viewer's built-in Korean font
        /// (HYGoThic-Medium, UniKS-UCS2-H: the text is written as UTF-16 hex strings; ASCII half width).
        /// </summary>
        private static byte[] Pdf(List<(string Name, string Value)> fields)
        {
            var text = new StringBuilder("BT /F1 12 Tf 50 790 Td 16 TL\n");
            foreach (var (name, value) in fields)
                text.Append('<').Append(Convert.ToHexString(Encoding.BigEndianUnicode.GetBytes($"{name}: {value}"))).Append("> Tj T*\n");
            text.Append("ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type0 /BaseFont /HYGoThic-Medium /Encoding /UniKS-UCS2-H /DescendantFonts [6 0 R] >>",
                $"<< /Length {text.Length} >>\nstream\n{text}\nendstream",
                "<< /Type /Font /Subtype /CIDFontType0 /BaseFont /HYGoThic-Medium /CIDSystemInfo << /Registry (Adobe) /Ordering (Korea1) /Supplement 1 >> /FontDescriptor 7 0 R /W [1 95 500] >>",
                "<< /Type /FontDescriptor /FontName /HYGoThic-Medium /Flags 4 /FontBBox [-6 -145 1003 880] /ItalicAngle 0 /Ascent 880 /Descent -120 /CapHeight 880 /StemV 93 >>",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
