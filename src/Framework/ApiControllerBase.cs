using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Authentication;
using GALREVAN.Framework.ApiUtils.Responses;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.Framework.ApiUtils.Controllers
{
    /// <summary>
    /// Base of the API controllers: runs an action's function for the requesting user and shapes
    /// its result or its exception into a response.
    /// </summary>
    public abstract class ApiControllerBase : ControllerBase
    {
        private readonly ILogger _logger;

        /// <summary>
        /// The logger records the exceptions that ExecuteFunction answers with 400.
        /// </summary>
        protected ApiControllerBase(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Calls the function with the user read from the token's claims and the application id of
        /// the X-ApplicationId header (null when absent or not a Guid). An IActionResult is answered
        /// as it is, any other value as 200 with its rows in a ResponseList, an exception as 400.
        /// </summary>
        protected async Task<IActionResult> ExecuteFunction<T>(Func<RequestUser, Guid?, Task<T>> function)
        {
            try
            {
                var user = new RequestUser
                {
                    ApplicationId = Guid.TryParse(User.FindFirst("applicationId")?.Value, out var userApplicationId) ? userApplicationId : null,
                    FullName = User.FindFirst("fullName")?.Value
                };
                Guid? applicationId = Guid.TryParse(Request.Headers["X-ApplicationId"], out var headerApplicationId) ? headerApplicationId : null;
                var result = await function(user, applicationId);
                if (result is IActionResult actionResult)
                {
                    return actionResult;
                }
                return Ok(new ResponseList<object> { Code = StatusCodes.Status200OK, Message = "Success", Data = result as IEnumerable<object> });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "{Message}", ex.Message);
                return BadRequest(new ResponseList<object> { Code = StatusCodes.Status400BadRequest, Message = ex.Message });
            }
        }
    }
}
