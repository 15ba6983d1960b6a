using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;

namespace Client.Helpers
{
    public static class JwtParser
    {
        /// <summary>
        /// Lee los claims de la parte central (payload, base64url) de un JWT, sin comprobar su firma.
        /// </summary>
        public static IEnumerable<Claim> ParseClaimsFromJwt(string jwt)
        {
            var payload = jwt.Split('.')[1].Replace('-', '+').Replace('_', '/');
            var json = Convert.FromBase64String(payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '='));
            var valores = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json);

            return valores.Select(kvp => new Claim(kvp.Key, kvp.Value.ToString()));
        }
    }
}
