/*
 * Checks that a JWT has not expired by reading its exp claim, in Unix seconds, from JwtParser's
 * claims and comparing it with the current time.
 */
using Client.Helpers;
using System;
using System.Linq;

namespace Client.Auth
{
    public static class TokenHelper
    {
        public static bool ValidateTokenExpiration(string token)
        {
            var claims = JwtParser.ParseClaimsFromJwt(token).ToList();

            if (claims?.Count == 0)
                return false;

            // The type match ignores case, and only the first exp claim counts.
            var expValue = claims.Where(s => s.Type.ToLower() == "exp")
                .Select(s => s.Value)
                .FirstOrDefault();

            if (String.IsNullOrEmpty(expValue))
                return false;

            var timeExpiration = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(expValue));

            if (timeExpiration < DateTime.Now)
                return false;


            return true;
        }
    }
}
