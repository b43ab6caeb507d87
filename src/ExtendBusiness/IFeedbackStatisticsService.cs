using GALREVAN.BaseFeedback.ExtendBusiness.Statistical.Models;
using GALREVAN.BaseService.Business.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace GALREVAN.BaseFeedback.ExtendBusiness
{
    /// <summary>
    /// Feedback statistics of one application: counts grouped by organisational unit, category and
    /// status, and their spreadsheets.
    /// </summary>
    public interface IFeedbackStatisticsService
    {
        IEnumerable<FeedbackStatisticalByObject> GetAllStatisticalByObject(Guid? applicationId, FeedbackQueryModel query);

        IEnumerable<FeedbackStatisticalByCategory> GetAllStatisticalByCategory(Guid? applicationId, FeedbackQueryModel query);

        IEnumerable<FeedbackStatisticalByStatus> GetAllStatisticalByStatus(Guid? applicationId, FeedbackQueryModel query);

        Task<MemoryStream> ExportExcelStatisticalByObject(Guid? applicationId, string fullName, FeedbackQueryModel query);

        Task<MemoryStream> ExportExelsStatisticalByCategory(Guid? applicationId, string fullName, FeedbackQueryModel query);

        MemoryStream ExportExcelsStatisticalByStatus(Guid? applicationId, string fullName, FeedbackQueryModel query);

        /// <summary>
        /// Detailed report of the matching records, grouped by groupBy: "Object", "Category" or "Status".
        /// </summary>
        Task<MemoryStream> ExportExcelsReport(Guid? applicationId, string fullName, FeedbackQueryModel query, string groupBy);
    }
}
