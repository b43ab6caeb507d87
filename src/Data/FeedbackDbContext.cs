using Microsoft.EntityFrameworkCore;

namespace GALREVAN.BaseFeedback.Data
{
    /// <summary>
    /// The feedback database, on SQLite: one table, Feedback.
    /// </summary>
    public class FeedbackDbContext : DbContext
    {
        public FeedbackDbContext(DbContextOptions<FeedbackDbContext> options) : base(options)
        {
        }

        public DbSet<Feedback> Feedback { get; set; }
    }
}
