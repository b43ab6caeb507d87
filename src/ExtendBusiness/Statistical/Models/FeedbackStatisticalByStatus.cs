namespace GALREVAN.BaseFeedback.ExtendBusiness.Statistical.Models
{
    /// <summary>
    /// The number of feedback records of one status.
    /// </summary>
    public class FeedbackStatisticalByStatus
    {
        public int Status { get; set; }

        public int Count { get; set; }
    }
}
