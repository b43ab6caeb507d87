// Stand-in for the sign-in service that issues the API's bearer tokens: it checks no password and
// signs a token for whatever full name and application id it is given.
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace SignIn
{
    public static class SignInStub
    {
        /// <summary>
        /// Prints a token for: dotnet run --project stubs/SignIn -- "full name" application-id,
        /// signed with the key of src/appsettings.json (run from the project's root).
        /// </summary>
        public static void Main(string[] args)
        {
            using var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine("src", "appsettings.json")));
            var key = settings.RootElement.GetProperty("Jwt").GetProperty("Key").GetString();
            Console.WriteLine(IssueToken(key, args[0], Guid.Parse(args[1])));
        }

        /// <summary>
        /// A token for one day carrying the claims that RequestUser reads, fullName and applicationId.
        /// </summary>
        public static string IssueToken(string key, string fullName, Guid applicationId)
        {
            return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Claims = new Dictionary<string, object> { ["fullName"] = fullName, ["applicationId"] = applicationId.ToString() },
                Expires = DateTime.UtcNow.AddDays(1),
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key)), SecurityAlgorithms.HmacSha256)
            });
        }
    }
}
