using System;
using System.Collections.Generic;

namespace GALREVAN.BaseService.Business.ViewModels
{
    /// <summary>
    /// Filter, sort and paging of a feedback statistics query. A filter field narrows the records
    /// only when it is set.
    /// </summary>
    public class FeedbackQueryModel
    {
        public string FeedbackType { get; set; }

        public string Category { get; set; }

        public string ObjectId { get; set; }

        public List<string> ObjectIds { get; set; }

        public int? Status { get; set; }

        public string Username { get; set; }

        public DateTime? FromDate { get; set; }

        public DateTime? ToDate { get; set; }

        /// <summary>
        /// A row field (the group's key or Count), with a leading '-' for descending; empty orders by the key.
        /// </summary>
        public string Sort { get; set; }

        public int PageSize { get; set; }

        /// <summary>
        /// The page to take, from 1.
        /// </summary>
        public int CurrentPage { get; set; }
    }
}
