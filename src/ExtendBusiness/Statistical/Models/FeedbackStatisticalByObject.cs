namespace GALREVAN.BaseFeedback.ExtendBusiness.Statistical.Models
{
    /// <summary>
    /// The number of feedback records of one organisational unit.
    /// </summary>
    public class FeedbackStatisticalByObject
    {
        public string ObjectId { get; set; }

        public int Count { get; set; }
    }
}
