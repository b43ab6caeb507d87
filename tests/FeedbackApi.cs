using GALREVAN.BaseFeedback.Data;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SignIn;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace BackEnd.Tests
{
    /// <summary>
    /// The API in the test host on a database of its own, holding three records of application A and
    /// one of application B.
    /// </summary>
    public class FeedbackApi : WebApplicationFactory<Program>
    {
        public static readonly Guid ApplicationA = Guid.Parse("3f2504e0-4f89-11d3-9a0c-0305e82c3301");
        public static readonly Guid ApplicationB = Guid.Parse("9b2c1d3e-0000-4000-8000-000000000002");

        private readonly string _database = Path.Combine(Path.GetTempPath(), $"feedback-{Guid.NewGuid()}.db");

        public FeedbackApi()
        {
            using var scope = Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<FeedbackDbContext>();
            context.Feedback.AddRange(
                Record(ApplicationA, "Complaint", "Traffic", "u1", 1, "an", new DateTime(2026, 1, 5, 8, 0, 0)),
                Record(ApplicationA, "Complaint", "Traffic", "u2", 2, "binh", new DateTime(2026, 1, 10)),
                Record(ApplicationA, "Question", "Health", "u1", 1, "an", new DateTime(2026, 2, 1)),
                Record(ApplicationB, "Complaint", "Traffic", "u1", 1, "an", new DateTime(2026, 1, 5, 8, 0, 0)));
            context.SaveChanges();
        }

        /// <summary>
        /// A client sending a token from the sign-in stand-in for the application and full name.
        /// </summary>
        public HttpClient Client(Guid applicationId, string fullName = "Nguyễn An")
        {
            var client = CreateClient();
            var token = SignInStub.IssueToken(Services.GetRequiredService<IConfiguration>()["Jwt:Key"], fullName, applicationId);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return client;
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseSetting("ConnectionStrings:Feedback", $"Data Source={_database};Pooling=False");
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            File.Delete(_database);
        }

        private static Feedback Record(Guid applicationId, string feedbackType, string category, string objectId, int status, string username, DateTime createdDate)
        {
            return new Feedback
            {
                Id = Guid.NewGuid(), ApplicationId = applicationId, FeedbackType = feedbackType, Category = category,
                ObjectId = objectId, Status = status, Username = username, CreatedDate = createdDate
            };
        }
    }
}
