using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace BackEnd.Tests
{
    public class StatisticsTests : IClassFixture<FeedbackApi>
    {
        private readonly FeedbackApi _api;

        public StatisticsTests(FeedbackApi api)
        {
            _api = api;
        }

        [Theory]
        [InlineData("by-object", "u1:2,u2:1")]
        [InlineData("by-category", "Health:1,Traffic:2")]
        [InlineData("by-status", "1:2,2:1")]
        public async Task CountsTheRecordsOfTheTokensApplication(string route, string expected)
        {
            Assert.Equal(expected, await Rows(_api.Client(FeedbackApi.ApplicationA), route));
        }

        [Theory]
        [InlineData("feedbackType=Question", "u1:1")]
        [InlineData("category=Traffic", "u1:1,u2:1")]
        [InlineData("objectId=u2", "u2:1")]
        [InlineData("objectIds=u2&objectIds=u3", "u2:1")]
        [InlineData("status=1", "u1:2")]
        [InlineData("username=binh", "u2:1")]
        [InlineData("fromDate=2026-01-10&toDate=2026-02-01", "u1:1,u2:1")]
        [InlineData("sort=count&page=2&size=1", "u1:2")]
        [InlineData("sort=-objectId&size=1", "u2:1")]
        public async Task QueryNarrowsOrdersAndPagesTheRows(string query, string expected)
        {
            Assert.Equal(expected, await Rows(_api.Client(FeedbackApi.ApplicationA), "by-object?" + query));
        }

        [Fact]
        public async Task HeaderApplicationIdWinsOverTheTokens()
        {
            var client = _api.Client(FeedbackApi.ApplicationA);
            client.DefaultRequestHeaders.Add("X-ApplicationId", FeedbackApi.ApplicationB.ToString());
            Assert.Equal("u1:1", await Rows(client, "by-object"));
        }

        [Fact]
        public async Task FilterThatIsNotJsonIsAnswered400()
        {
            var response = await _api.Client(FeedbackApi.ApplicationA).GetAsync("/v1/feedback-statistics/by-status?filter=nope");
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal(400, JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("code").GetInt32());
        }

        /// <summary>
        /// The rows of the response's data, each as its values joined by ':'.
        /// </summary>
        private static async Task<string> Rows(HttpClient client, string route)
        {
            var response = await client.GetAsync("/v1/feedback-statistics/" + route);
            response.EnsureSuccessStatusCode();
            var data = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("data");
            return string.Join(",", data.EnumerateArray().Select(row => string.Join(":", row.EnumerateObject().Select(field => field.Value.ToString()))));
        }
    }
}
