using System;
using System.Web;
using Microsoft.AspNetCore.Components;

namespace Client.Helpers
{
    public static class NavigationManagerExtensions
    {
        /// <summary>
        /// The value of key in the current address's query string, or null.
        /// </summary>
        public static string QueryString(this NavigationManager navigationManager, string key)
        {
            return HttpUtility.ParseQueryString(new Uri(navigationManager.Uri).Query)[key];
        }
    }
}
