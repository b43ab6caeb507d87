namespace GALREVAN.BaseFeedback.ExtendBusiness.Statistical.Models
{
    /// <summary>
    /// The number of feedback records of one category.
    /// </summary>
    public class FeedbackStatisticalByCategory
    {
        public string Category { get; set; }

        public int Count { get; set; }
    }
}
