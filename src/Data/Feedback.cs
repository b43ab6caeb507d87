using System;

namespace GALREVAN.BaseFeedback.Data
{
    /// <summary>
    /// A feedback record, with the fields that the statistics filter and group on. The base module
    /// that files feedback is not part of this code.
    /// </summary>
    public class Feedback
    {
        public Guid Id { get; set; }

        public Guid ApplicationId { get; set; }

        public string FeedbackType { get; set; }

        public string Category { get; set; }

        /// <summary>
        /// The organisational unit that the feedback concerns.
        /// </summary>
        public string ObjectId { get; set; }

        public int Status { get; set; }

        public string Username { get; set; }

        public DateTime CreatedDate { get; set; }
    }
}
