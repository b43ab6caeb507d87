using System.Collections.Generic;

namespace GALREVAN.Framework.ApiUtils.Responses
{
    /// <summary>
    /// Response body of the API: the status code, a message and the rows.
    /// </summary>
    public class ResponseList<T>
    {
        public int Code { get; set; }

        public string Message { get; set; }

        public IEnumerable<T> Data { get; set; }
    }
}
