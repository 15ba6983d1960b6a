using System;
using Microsoft.AspNetCore.Components.Authorization;

namespace Client.Helpers
{
    public static class AuthenticationStateHelper
    {
        /// <summary>
        /// True only for a signed-in user whose "id" claim is the given process id, ignoring case.
        /// </summary>
        public static bool ValidaPeticion(AuthenticationState authenticationState, string id)
        {
            var user = authenticationState.User;

            return user.Identity?.IsAuthenticated == true
                && string.Equals(user.FindFirst("id")?.Value, id, StringComparison.OrdinalIgnoreCase);
        }
    }
}
