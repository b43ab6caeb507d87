using ClosedXML.Excel;
using GALREVAN.BaseFeedback.Data;
using GALREVAN.BaseFeedback.ExtendBusiness.Statistical.Models;
using GALREVAN.BaseService.Business.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace GALREVAN.BaseFeedback.ExtendBusiness
{
    /// <summary>
    /// Counts the feedback records of the FeedbackDbContext and writes them into spreadsheets.
    /// </summary>
    public class FeedbackStatisticsService : IFeedbackStatisticsService
    {
        private readonly FeedbackDbContext _context;

        public FeedbackStatisticsService(FeedbackDbContext context)
        {
            _context = context;
        }

        public IEnumerable<FeedbackStatisticalByObject> GetAllStatisticalByObject(Guid? applicationId, FeedbackQueryModel query)
        {
            var rows = Filter(applicationId, query).GroupBy(f => f.ObjectId)
                .Select(g => new FeedbackStatisticalByObject { ObjectId = g.Key, Count = g.Count() });
            return SortAndPage(rows, query, row => row.ObjectId, row => row.Count);
        }

        public IEnumerable<FeedbackStatisticalByCategory> GetAllStatisticalByCategory(Guid? applicationId, FeedbackQueryModel query)
        {
            var rows = Filter(applicationId, query).GroupBy(f => f.Category)
                .Select(g => new FeedbackStatisticalByCategory { Category = g.Key, Count = g.Count() });
            return SortAndPage(rows, query, row => row.Category, row => row.Count);
        }

        public IEnumerable<FeedbackStatisticalByStatus> GetAllStatisticalByStatus(Guid? applicationId, FeedbackQueryModel query)
        {
            var rows = Filter(applicationId, query).GroupBy(f => f.Status)
                .Select(g => new FeedbackStatisticalByStatus { Status = g.Key, Count = g.Count() });
            return SortAndPage(rows, query, row => row.Status, row => row.Count);
        }

        public Task<MemoryStream> ExportExcelStatisticalByObject(Guid? applicationId, string fullName, FeedbackQueryModel query)
        {
            var rows = GetAllStatisticalByObject(applicationId, query).Select(row => new object[] { row.ObjectId, row.Count });
            return Task.FromResult(Workbook("Thống kê số lượng phản ánh theo đơn vị", fullName, rows.Prepend(new object[] { "Đơn vị", "Số lượng" })));
        }

        public Task<MemoryStream> ExportExelsStatisticalByCategory(Guid? applicationId, string fullName, FeedbackQueryModel query)
        {
            var rows = GetAllStatisticalByCategory(applicationId, query).Select(row => new object[] { row.Category, row.Count });
            return Task.FromResult(Workbook("Thống kê số lượng phản ánh theo lĩnh vực", fullName, rows.Prepend(new object[] { "Lĩnh vực", "Số lượng" })));
        }

        public MemoryStream ExportExcelsStatisticalByStatus(Guid? applicationId, string fullName, FeedbackQueryModel query)
        {
            var rows = GetAllStatisticalByStatus(applicationId, query).Select(row => new object[] { row.Status, row.Count });
            return Workbook("Thống kê số lượng phản ánh theo trạng thái", fullName, rows.Prepend(new object[] { "Trạng thái", "Số lượng" }));
        }

        /// <summary>
        /// The page of matching records, oldest first, grouped by groupBy ("Object", "Category" or
        /// "Status"): a heading row with each group's key and count, then its records.
        /// </summary>
        public async Task<MemoryStream> ExportExcelsReport(Guid? applicationId, string fullName, FeedbackQueryModel query, string groupBy)
        {
            var (label, key) = groupBy switch
            {
                "Object" => ("Đơn vị", (Func<Feedback, object>)(f => f.ObjectId)),
                "Category" => ("Lĩnh vực", f => f.Category),
                "Status" => ("Trạng thái", f => f.Status),
                _ => throw new ArgumentOutOfRangeException(nameof(groupBy), groupBy, "Expected Object, Category or Status.")
            };
            var records = await Page(Filter(applicationId, query).OrderBy(f => f.CreatedDate).ThenBy(f => f.Id), query).ToListAsync();
            var rows = new List<object[]> { new object[] { "Loại phản ánh", "Lĩnh vực", "Đơn vị", "Trạng thái", "Người gửi", "Ngày tạo" } };
            foreach (var group in records.GroupBy(key).OrderBy(g => g.Key))
            {
                rows.Add(new object[] { $"{label}: {group.Key}", $"Số lượng: {group.Count()}" });
                rows.AddRange(group.Select(f => new object[] { f.FeedbackType, f.Category, f.ObjectId, f.Status, f.Username, f.CreatedDate }));
            }
            return Workbook($"Báo cáo phản ánh theo {label.ToLowerInvariant()}", fullName, rows);
        }

        /// <summary>
        /// The application's records, narrowed by each filter field of the query that is set.
        /// </summary>
        private IQueryable<Feedback> Filter(Guid? applicationId, FeedbackQueryModel query)
        {
            var feedback = _context.Feedback.Where(f => f.ApplicationId == applicationId);
            if (!string.IsNullOrEmpty(query.FeedbackType))
            {
                feedback = feedback.Where(f => f.FeedbackType == query.FeedbackType);
            }
            if (!string.IsNullOrEmpty(query.Category))
            {
                feedback = feedback.Where(f => f.Category == query.Category);
            }
            if (!string.IsNullOrEmpty(query.ObjectId))
            {
                feedback = feedback.Where(f => f.ObjectId == query.ObjectId);
            }
            if (query.ObjectIds != null && query.ObjectIds.Count > 0)
            {
                feedback = feedback.Where(f => query.ObjectIds.Contains(f.ObjectId));
            }
            if (query.Status.HasValue)
            {
                feedback = feedback.Where(f => f.Status == query.Status);
            }
            if (!string.IsNullOrEmpty(query.Username))
            {
                feedback = feedback.Where(f => f.Username == query.Username);
            }
            if (query.FromDate.HasValue)
            {
                feedback = feedback.Where(f => f.CreatedDate >= query.FromDate);
            }
            if (query.ToDate.HasValue)
            {
                feedback = feedback.Where(f => f.CreatedDate <= query.ToDate);
            }
            return feedback;
        }

        /// <summary>
        /// Orders the rows by the field that Sort names, Count or else the key, descending after a
        /// leading '-', then takes one page of them.
        /// </summary>
        private static List<TRow> SortAndPage<TRow, TKey>(IQueryable<TRow> rows, FeedbackQueryModel query,
            Expression<Func<TRow, TKey>> key, Expression<Func<TRow, int>> count)
        {
            var sort = query.Sort ?? "";
            var descending = sort.StartsWith('-');
            var ordered = sort.TrimStart('-').Equals("Count", StringComparison.OrdinalIgnoreCase)
                ? (descending ? rows.OrderByDescending(count) : rows.OrderBy(count)).ThenBy(key)
                : descending ? rows.OrderByDescending(key) : rows.OrderBy(key);
            return Page(ordered, query).ToList();
        }

        /// <summary>
        /// The page CurrentPage (from 1) of PageSize items.
        /// </summary>
        private static IQueryable<T> Page<T>(IQueryable<T> items, FeedbackQueryModel query)
        {
            return items.Skip((query.CurrentPage - 1) * query.PageSize).Take(query.PageSize);
        }

        /// <summary>
        /// One sheet: the title, the exporter's name, then the rows from the third line on.
        /// </summary>
        private static MemoryStream Workbook(string title, string fullName, IEnumerable<object[]> rows)
        {
            using var workbook = new XLWorkbook();
            var sheet = workbook.AddWorksheet("Phản ánh");
            sheet.Cell(1, 1).Value = title;
            sheet.Cell(2, 1).Value = $"Người xuất: {fullName}";
            sheet.Cell(3, 1).InsertData(rows);
            var stream = new MemoryStream();
            workbook.SaveAs(stream);
            return stream;
        }
    }
}
