using System;

namespace GALREVAN.Framework.ApiUtils.Authentication
{
    /// <summary>
    /// The requesting user, from the claims of the caller's bearer token ("applicationId" and
    /// "fullName"). An anonymous caller has no values.
    /// </summary>
    public class RequestUser
    {
        public Guid? ApplicationId { get; set; }

        public string FullName { get; set; }
    }
}
