using ClosedXML.Excel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BackEnd.Tests
{
    public class ExportTests : IClassFixture<FeedbackApi>
    {
        private readonly FeedbackApi _api;

        public ExportTests(FeedbackApi api)
        {
            _api = api;
        }

        [Theory]
        [InlineData("by-object", "Thong_ke_so_luong_phan_anh_theo_don_vi.xlsx", "Thống kê số lượng phản ánh theo đơn vị", "Đơn vị|Số lượng", "u1|2", "u2|1")]
        [InlineData("by-category", "Thong_ke_so_luong_phan_anh_theo_linh_vuc.xlsx", "Thống kê số lượng phản ánh theo lĩnh vực", "Lĩnh vực|Số lượng", "Health|1", "Traffic|2")]
        [InlineData("by-status", "Thong_ke_so_luong_phan_anh_theo_trang_thai.xlsx", "Thống kê số lượng phản ánh theo trạng thái", "Trạng thái|Số lượng", "1|2", "2|1")]
        public async Task StatisticsDownloadShowsTheExporterAndTheRows(string route, string fileName, string title, params string[] rows)
        {
            Assert.Equal(new[] { title, "Người xuất: Nguyễn An" }.Concat(rows), await Sheet(route + "/export-file", fileName));
        }

        [Theory]
        [InlineData("report-by-object", "Bao_cao_phan_anh_theo_don_vi.xlsx", "Báo cáo phản ánh theo đơn vị",
            "Đơn vị: u1|Số lượng: 2", "Complaint|Traffic|u1|1|an|1/5/2026 8:00", "Question|Health|u1|1|an|2/1/2026",
            "Đơn vị: u2|Số lượng: 1", "Complaint|Traffic|u2|2|binh|1/10/2026")]
        [InlineData("report-by-category", "Bao_cao_phan_anh_theo_linh_vuc.xlsx", "Báo cáo phản ánh theo lĩnh vực",
            "Lĩnh vực: Health|Số lượng: 1", "Question|Health|u1|1|an|2/1/2026",
            "Lĩnh vực: Traffic|Số lượng: 2", "Complaint|Traffic|u1|1|an|1/5/2026 8:00", "Complaint|Traffic|u2|2|binh|1/10/2026")]
        [InlineData("report-by-status", "Bao_cao_phan_anh_theo_trang_thai.xlsx", "Báo cáo phản ánh theo trạng thái",
            "Trạng thái: 1|Số lượng: 2", "Complaint|Traffic|u1|1|an|1/5/2026 8:00", "Question|Health|u1|1|an|2/1/2026",
            "Trạng thái: 2|Số lượng: 1", "Complaint|Traffic|u2|2|binh|1/10/2026")]
        public async Task ReportGroupsTheRecords(string route, string fileName, string title, params string[] rows)
        {
            var header = "Loại phản ánh|Lĩnh vực|Đơn vị|Trạng thái|Người gửi|Ngày tạo";
            Assert.Equal(new[] { title, "Người xuất: Nguyễn An", header }.Concat(rows), await Sheet(route + "/export-file", fileName));
        }

        /// <summary>
        /// Downloads the file with a token for Nguyễn An of application A, checks its name and gives
        /// the sheet's rows, each as its cells joined by '|'.
        /// </summary>
        private async Task<string[]> Sheet(string route, string fileName)
        {
            var response = await _api.Client(FeedbackApi.ApplicationA).GetAsync("/v1/feedback-statistics/" + route);
            Assert.Equal(fileName, response.Content.Headers.ContentDisposition.FileName);
            using var workbook = new XLWorkbook(new MemoryStream(await response.Content.ReadAsByteArrayAsync()));
            return workbook.Worksheet(1).RowsUsed().Select(row => string.Join("|", row.CellsUsed().Select(cell => cell.GetFormattedString()))).ToArray();
        }
    }
}
