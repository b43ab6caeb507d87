/*
 * Exposes HTTP GET endpoints that return feedback statistics grouped by object, category or
 * status, either as JSON lists or as downloadable Excel workbooks. Every action follows the same
 * path. The base controller's ExecuteFunction supplies the requesting user and an optional
 * application id. The action then builds a FeedbackQueryModel from a JSON query string or filter,
 * overwrites its filter and paging fields with the individual query parameters, and passes it to
 * the injected statistics service. The injected service is the only state the actions share, and
 * each request builds its own model.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.BaseFeedback.ExtendBusiness;
using GALREVAN.Framework.ApiUtils.Authentication;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.BaseService.Business.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.BaseFeedback.ExtendBusiness.Statistical.Models;

namespace GALREVAN.BaseFeedback.ExtendApis
{
    /// <summary>
    /// Routes are versioned through the URL segment, so version 1.0 endpoints live under
    /// v1.0/feedback-statistics. ApiController enables attribute-routing requirements and automatic
    /// model-state validation responses.
    /// </summary>
    [ApiVersion("1.0")]
    [Route("v{api-version:apiVersion}/feedback-statistics")]
    [ApiController]
    public class FeedbackStatisticsController : ApiControllerBase
    {
        /// <summary>
        /// This is the only dependency, and every action uses it. It is assigned once in the
        /// constructor and never reassigned, so the controller keeps no per-request state of its
        /// own.
        /// </summary>
        private readonly IFeedbackStatisticsService _feedbackStatisticsService;

        /// <summary>
        /// The logger goes to ApiControllerBase and the service is stored for the actions. Both
        /// come from dependency injection.
        /// </summary>
        public FeedbackStatisticsController(IFeedbackStatisticsService feedbackStatisticalService, ILogger<FeedbackStatisticsController> logger) : base(logger)
        {
            _feedbackStatisticsService = feedbackStatisticalService;
        }

        /// <summary>
        /// Returns one page of counts grouped by object. objectIds binds from repeated keys such as
        /// ?objectIds=a&amp;objectIds=b, and page and size default to 1 and 20 when omitted.
        /// </summary>
        [HttpGet("by-object")]
        [ProducesResponseType(typeof(ResponseList<FeedbackStatisticalByObject>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetAllStatisticalByObject([FromQuery] string feedbackType, [FromQuery] string category,
            [FromQuery] string objectId, [FromQuery] List<string> objectIds, [FromQuery] int? status, [FromQuery] string username,
            [FromQuery] DateTime? fromDate, [FromQuery] DateTime? toDate,
            [FromQuery] int page = 1, [FromQuery] int size = 20, [FromQuery] string sort = "", [FromQuery] string queryString = "{ }",
            [FromQuery] string filter = "")
        {
            // ExecuteFunction from the base class invokes this callback with the caller and an
            // optional application id. How its result or any exception becomes the HTTP response
            // is decided there.
            return await base.ExecuteFunction<IEnumerable<FeedbackStatisticalByObject>>(async (RequestUser user, Guid? applicationId) =>
            {
                // The service call below is synchronous, so Task.Run runs it on a thread-pool
                // thread and yields a task the async callback can await.
                return await Task.Run(() =>
                {
                    // queryString defaults to "{ }", which deserializes to a model with default
                    // property values. System.Text.Json with default options matches property
                    // names case-sensitively and throws JsonException on malformed text.
                    var data = JsonSerializer.Deserialize<FeedbackQueryModel>(queryString);

                    // A non-blank filter replaces the queryString result entirely rather than
                    // merging with it, so when both are sent only filter counts.
                    if (!string.IsNullOrWhiteSpace(filter))
                    {
                        data = JsonSerializer.Deserialize<FeedbackQueryModel>(filter);
                    }
                    // The assignments below run unconditionally, so each of these fields ends up
                    // equal to its query parameter even when that parameter was not sent. Example:
                    // filter {"Sort":"date"} with no sort parameter leaves data.Sort as "",
                    // because sort defaults to the empty string. Only model fields not listed here
                    // keep their JSON values.
                    data.FeedbackType = feedbackType;
                    data.Category = category;
                    data.ObjectId = objectId;
                    data.ObjectIds = objectIds;
                    data.Status = status;
                    data.Username = username;
                    data.FromDate = fromDate;
                    data.ToDate = toDate;
                    data.Sort = sort;
                    // Paging always comes from page and size, so a PageSize or CurrentPage in the
                    // JSON is overwritten. Nothing here checks ranges, so zero or negative values
                    // reach the service unchanged.
                    data.PageSize = size;
                    data.CurrentPage = page;
                    // The application id handed to the callback takes precedence. Only when it is
                    // null does the query fall back to the caller's own ApplicationId.
                    return _feedbackStatisticsService.GetAllStatisticalByObject(applicationId ?? user.ApplicationId, data);
                });
            });
        }

        /// <summary>
        /// Same contract as the by-object list, but it calls the service's category method and
        /// returns FeedbackStatisticalByCategory rows.
        /// </summary>
        [HttpGet("by-category")]
        [ProducesResponseType(typeof(ResponseList<FeedbackStatisticalByCategory>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetAllStatisticalByCategory([FromQuery] string feedbackType, [FromQuery] string category,
            [FromQuery] string objectId, [FromQuery] List<string> objectIds, [FromQuery] int? status, [FromQuery] string username,
            [FromQuery] DateTime? fromDate, [FromQuery] DateTime? toDate,
            [FromQuery] int page = 1, [FromQuery] int size = 20, [FromQuery] string sort = "", [FromQuery] string queryString = "{ }",
            [FromQuery] string filter = "")
        {
            return await base.ExecuteFunction<IEnumerable<FeedbackStatisticalByCategory>>(async (RequestUser user, Guid? applicationId) =>
            {
                return await Task.Run(() =>
                {
                    // Model construction matches the by-object action: queryString first, then
                    // filter replaces it when not blank, then the query parameters overwrite the
                    // shared fields.
                    var data = JsonSerializer.Deserialize<FeedbackQueryModel>(queryString);
                    if (!string.IsNullOrWhiteSpace(filter))
                    {
                        data = JsonSerializer.Deserialize<FeedbackQueryModel>(filter);
                    }
                    data.FeedbackType = feedbackType;
                    data.Category = category;
                    data.ObjectId = objectId;
                    data.ObjectIds = objectIds;
                    data.Status = status;
                    data.Username = username;
                    data.FromDate = fromDate;
                    data.ToDate = toDate;
                    data.Sort = sort;
                    data.PageSize = size;
                    data.CurrentPage = page;
                    return _feedbackStatisticsService.GetAllStatisticalByCategory(applicationId ?? user.ApplicationId, data);
                });
            });
        }

        /// <summary>
        /// Same contract again for the status grouping. The status parameter is still copied into
        /// the model as a filter value alongside that grouping.
        /// </summary>
        [HttpGet("by-status")]
        [ProducesResponseType(typeof(ResponseList<FeedbackStatisticalByStatus>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetAllStatisticalByStatus([FromQuery] string feedbackType, [FromQuery] string category,
            [FromQuery] string objectId, [FromQuery] List<string> objectIds, [FromQuery] int? status, [FromQuery] string username,
            [FromQuery] DateTime? fromDate, [FromQuery] DateTime? toDate,
            [FromQuery] int page = 1, [FromQuery] int size = 20, [FromQuery] string sort = "", [FromQuery] string queryString = "{ }",
            [FromQuery] string filter = "")
        {
            return await base.ExecuteFunction<IEnumerable<FeedbackStatisticalByStatus>>(async (RequestUser user, Guid? applicationId) =>
            {
                return await Task.Run(() =>
                {
                    var data = JsonSerializer.Deserialize<FeedbackQueryModel>(queryString);
                    if (!string.IsNullOrWhiteSpace(filter))
                    {
                        data = JsonSerializer.Deserialize<FeedbackQueryModel>(filter);
                    }
                    data.FeedbackType = feedbackType;
                    data.Category = category;
                    data.ObjectId = objectId;
                    data.ObjectIds = objectIds;
                    data.Status = status;
                    data.Username = username;
                    data.FromDate = fromDate;
                    data.ToDate = toDate;
                    data.Sort = sort;
                    data.PageSize = size;
                    data.CurrentPage = page;
                    // The service result is returned as the Task.Run result, which the outer
                    // callback awaits and hands back to ExecuteFunction.
                    return _feedbackStatisticsService.GetAllStatisticalByStatus(applicationId ?? user.ApplicationId, data);
                });
            });
        }

        /// <summary>
        /// Produces the by-object statistics as an .xlsx download instead of JSON. Paging is copied
        /// into the model exactly as for the list endpoint, so the export receives the same page
        /// and size values, 1 and 20 by default.
        /// </summary>
        [HttpGet("by-object/export-file")]
        public async Task<IActionResult> ExportExcelStatisticalByObject([FromQuery] string feedbackType, [FromQuery] string category,
            [FromQuery] string objectId, [FromQuery] List<string> objectIds, [FromQuery] int? status, [FromQuery] string username,
            [FromQuery] DateTime? fromDate, [FromQuery] DateTime? toDate,
            [FromQuery] int page = 1, [FromQuery] int size = 20, [FromQuery] string sort = "", [FromQuery] string queryString = "{ }",
            [FromQuery] string filter = "")
        {
            return await base.ExecuteFunction<FileContentResult>(async (RequestUser user, Guid? applicationId) =>
            {
                var data = JsonSerializer.Deserialize<FeedbackQueryModel>(queryString);
                if (!string.IsNullOrWhiteSpace(filter))
                {
                    data = JsonSerializer.Deserialize<FeedbackQueryModel>(filter);
                }
                data.FeedbackType = feedbackType;
                data.Category = category;
                data.ObjectId = objectId;
                data.ObjectIds = objectIds;
                data.Status = status;
                data.Username = username;
                data.FromDate = fromDate;
                data.ToDate = toDate;
                data.Sort = sort;
                data.PageSize = size;
                data.CurrentPage = page;

                // Unlike the list actions, this service call is awaited directly, so no Task.Run
                // wrapper is involved. The caller's FullName is passed alongside the query model.
                var memoryStream = await _feedbackStatisticsService.ExportExcelStatisticalByObject(applicationId ?? user.ApplicationId, user.FullName, data);
                // Browsers hide most response headers from cross-origin scripts. Listing
                // Content-Disposition here lets a front end on another origin read the download
                // file name that File sets below.
                Response.Headers.Add("Access-Control-Expose-Headers", "Content-Disposition");
                // ToArray produces the byte array that File sends with the Office Open XML
                // spreadsheet MIME type. The third argument becomes the file name in the
                // Content-Disposition header.
                return File(memoryStream.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "Thong_ke_so_luong_phan_anh_theo_don_vi.xlsx");

            });
        }

        /// <summary>
        /// Category version of the statistics export. It follows the by-object export step for step
        /// and differs only in the service method and the download name.
        /// </summary>
        [HttpGet("by-category/export-file")]
        public async Task<IActionResult> ExportExcelStatisticalByCategory([FromQuery] string feedbackType, [FromQuery] string category,
            [FromQuery] string objectId, [FromQuery] List<string> objectIds, [FromQuery] int? status, [FromQuery] string username,
            [FromQuery] DateTime? fromDate, [FromQuery] DateTime? toDate,
            [FromQuery] int page = 1, [FromQuery] int size = 20, [FromQuery] string sort = "", [FromQuery] string queryString = "{ }",
            [FromQuery] string filter = "")
        {
            return await base.ExecuteFunction<FileContentResult>(async (RequestUser user, Guid? applicationId) =>
            {
                var data = JsonSerializer.Deserialize<FeedbackQueryModel>(queryString);
                if (!string.IsNullOrWhiteSpace(filter))
                {
                    data = JsonSerializer.Deserialize<FeedbackQueryModel>(filter);
                }
                data.FeedbackType = feedbackType;
                data.Category = category;
                data.ObjectId = objectId;
                data.ObjectIds = objectIds;
                data.Status = status;
                data.Username = username;
                data.FromDate = fromDate;
                data.ToDate = toDate;
                data.Sort = sort;
                data.PageSize = size;
                data.CurrentPage = page;

                // The awaited result is turned into a byte array below, so the whole workbook is
                // held in memory before the response is written.
                var memoryStream = await _feedbackStatisticsService.ExportExelsStatisticalByCategory(applicationId ?? user.ApplicationId, user.FullName, data);
                Response.Headers.Add("Access-Control-Expose-Headers", "Content-Disposition");
                return File(memoryStream.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "Thong_ke_so_luong_phan_anh_theo_linh_vuc.xlsx");

            });
        }

        /// <summary>
        /// Status version of the statistics export. Unlike the other two statistics exports, it
        /// builds the model and calls the service inside Task.Run.
        /// </summary>
        [HttpGet("by-status/export-file")]
        public async Task<IActionResult> ExportExcelStatisticalByStatis([FromQuery] string feedbackType, [FromQuery] string category,
            [FromQuery] string objectId, [FromQuery] List<string> objectIds, [FromQuery] int? status, [FromQuery] string username,
            [FromQuery] DateTime? fromDate, [FromQuery] DateTime? toDate,
            [FromQuery] int page = 1, [FromQuery] int size = 20, [FromQuery] string sort = "", [FromQuery] string queryString = "{ }",
            [FromQuery] string filter = "")
        {
            return await base.ExecuteFunction<FileContentResult>(async (RequestUser user, Guid? applicationId) =>
            {
                // The whole body runs on a thread-pool thread, including the header change and the
                // File call. The resulting FileContentResult comes back as the task's result.
                return await Task.Run(() =>
                {
                    var data = JsonSerializer.Deserialize<FeedbackQueryModel>(queryString);
                    if (!string.IsNullOrWhiteSpace(filter))
                    {
                        data = JsonSerializer.Deserialize<FeedbackQueryModel>(filter);
                    }
                    data.FeedbackType = feedbackType;
                    data.Category = category;
                    data.ObjectId = objectId;
                    data.ObjectIds = objectIds;
                    data.Status = status;
                    data.Username = username;
                    data.FromDate = fromDate;
                    data.ToDate = toDate;
                    data.Sort = sort;
                    data.PageSize = size;
                    data.CurrentPage = page;

                    // This service call is not awaited; its return value is used directly, and
                    // ToArray is called on it when building the file result.
                    var memorystream = _feedbackStatisticsService.ExportExcelsStatisticalByStatus(applicationId ?? user.ApplicationId, user.FullName, data);
                    // Same header exposure as the other exports, which cross-origin clients need
                    // in order to read the file name.
                    Response.Headers.Add("Access-Control-Expose-Headers", "Content-Disposition");
                    return File(memorystream.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "Thong_ke_so_luong_phan_anh_theo_trang_thai.xlsx");
                });
            });
        }

        /// <summary>
        /// Builds a report workbook rather than a statistics workbook. All three report actions
        /// call the same ExportExcelsReport and differ only in a grouping string and the download
        /// name.
        /// </summary>
        [HttpGet("report-by-object/export-file")]
        public async Task<IActionResult> GetExcelsReportByObject([FromQuery] string feedbackType, [FromQuery] string category,
            [FromQuery] string objectId, [FromQuery] List<string> objectIds, [FromQuery] int? status, [FromQuery] string username,
            [FromQuery] DateTime? fromDate, [FromQuery] DateTime? toDate,
            [FromQuery] int page = 1, [FromQuery] int size = 20, [FromQuery] string sort = "", [FromQuery] string queryString = "{ }",
            [FromQuery] string filter = "")
        {
            // The lambda names its second parameter ApplicationId, but it plays the same role as
            // applicationId in the other actions.
            return await base.ExecuteFunction<FileContentResult>(async (RequestUser user, Guid? ApplicationId) =>
            {
                var data = JsonSerializer.Deserialize<FeedbackQueryModel>(queryString);
                if (!string.IsNullOrWhiteSpace(filter))
                {
                    data = JsonSerializer.Deserialize<FeedbackQueryModel>(filter);
                }
                data.FeedbackType = feedbackType;
                data.Category = category;
                data.ObjectId = objectId;
                data.ObjectIds = objectIds;
                data.Status = status;
                data.Username = username;
                data.FromDate = fromDate;
                data.ToDate = toDate;
                data.Sort = sort;
                data.PageSize = size;
                data.CurrentPage = page;

                // The only argument that differs between the three report actions is this literal:
                // "Object" here, and "Category" or "Status" in the other two.
                var memorystream = await _feedbackStatisticsService.ExportExcelsReport(ApplicationId ?? user.ApplicationId, user.FullName, data, "Object");
                Response.Headers.Add("Access-Control-Expose-Headers", "Content-Disposition");
                return File(memorystream.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "Bao_cao_phan_anh_theo_don_vi.xlsx");
            });
        }

        /// <summary>
        /// Category report; identical to the object report apart from the "Category" string and the
        /// file name.
        /// </summary>
        [HttpGet("report-by-category/export-file")]
        public async Task<IActionResult> GetExcelsReportByCategory([FromQuery] string feedbackType, [FromQuery] string category,
            [FromQuery] string objectId, [FromQuery] List<string> objectIds, [FromQuery] int? status, [FromQuery] string username,
            [FromQuery] DateTime? fromDate, [FromQuery] DateTime? toDate,
            [FromQuery] int page = 1, [FromQuery] int size = 20, [FromQuery] string sort = "", [FromQuery] string queryString = "{ }",
            [FromQuery] string filter = "")
        {
            return await base.ExecuteFunction<FileContentResult>(async (RequestUser user, Guid? ApplicationId) =>
            {
                var data = JsonSerializer.Deserialize<FeedbackQueryModel>(queryString);
                if (!string.IsNullOrWhiteSpace(filter))
                {
                    data = JsonSerializer.Deserialize<FeedbackQueryModel>(filter);
                }
                data.FeedbackType = feedbackType;
                data.Category = category;
                data.ObjectId = objectId;
                data.ObjectIds = objectIds;
                data.Status = status;
                data.Username = username;
                data.FromDate = fromDate;
                data.ToDate = toDate;
                data.Sort = sort;
                data.PageSize = size;
                data.CurrentPage = page;

                // "Category" is the distinguishing argument here, and the application id again
                // falls back to the caller's when none is supplied.
                var memorystream = await _feedbackStatisticsService.ExportExcelsReport(ApplicationId ?? user.ApplicationId, user.FullName, data, "Category");
                Response.Headers.Add("Access-Control-Expose-Headers", "Content-Disposition");
                return File(memorystream.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "Bao_cao_phan_anh_theo_linh_vuc.xlsx");
            });
        }

        /// <summary>
        /// Status report; identical to the other two report actions apart from the "Status" string
        /// and the file name.
        /// </summary>
        [HttpGet("report-by-status/export-file")]
        public async Task<IActionResult> GetExcelsReportByStatus([FromQuery] string feedbackType, [FromQuery] string category,
            [FromQuery] string objectId, [FromQuery] List<string> objectIds, [FromQuery] int? status, [FromQuery] string username,
            [FromQuery] DateTime? fromDate, [FromQuery] DateTime? toDate,
            [FromQuery] int page = 1, [FromQuery] int size = 20, [FromQuery] string sort = "", [FromQuery] string queryString = "{ }",
            [FromQuery] string filter = "")
        {
            return await base.ExecuteFunction<FileContentResult>(async (RequestUser user, Guid? ApplicationId) =>
            {
                var data = JsonSerializer.Deserialize<FeedbackQueryModel>(queryString);
                if (!string.IsNullOrWhiteSpace(filter))
                {
                    data = JsonSerializer.Deserialize<FeedbackQueryModel>(filter);
                }
                data.FeedbackType = feedbackType;
                data.Category = category;
                data.ObjectId = objectId;
                data.ObjectIds = objectIds;
                data.Status = status;
                data.Username = username;
                data.FromDate = fromDate;
                data.ToDate = toDate;
                data.Sort = sort;
                data.PageSize = size;
                data.CurrentPage = page;

                // "Status" is passed in the same position where the other report actions pass
                // "Object" and "Category".
                var memorystream = await _feedbackStatisticsService.ExportExcelsReport(ApplicationId ?? user.ApplicationId, user.FullName, data, "Status");
                Response.Headers.Add("Access-Control-Expose-Headers", "Content-Disposition");
                // Like every export, this returns the workbook bytes under a fixed download name
                // set only by this literal, with no name sent by the client.
                return File(memorystream.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "Bao_cao_phan_anh_theo_trang_thai.xlsx");
            });
        }
    }
}
