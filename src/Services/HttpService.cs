/*
 * Every request goes through SendRequest. It reads the token from local storage on each call, so a
 * sign-in or sign-out applies to the next request without rebuilding the service. The Get, Post
 * and Put overloads differ only in HTTP method and in an optional JSON body. The caller picks the
 * HttpClient, and with it the base address.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;

namespace Client.Services
{
    /// <summary>
    /// JSON in and out, with the stored token as Bearer. A 401 sends the browser to /logout; any
    /// other failure throws with the server's message.
    /// </summary>
    public class HttpService : IHttpService
    {
        private NavigationManager _navigationManager;
        private ILocalStorageService _localStorageService;

        public HttpService(NavigationManager navigationManager, ILocalStorageService localStorageService)
        {
            _navigationManager = navigationManager;
            _localStorageService = localStorageService;
        }

        public Task<T> Get<T>(HttpClient httpClient, string uri)
        {
            return SendRequest<T>(httpClient, new HttpRequestMessage(HttpMethod.Get, uri));
        }

        /// <summary>
        /// POST with no body: the request carries no content at all.
        /// </summary>
        public Task<T> Post<T>(HttpClient httpClient, string uri)
        {
            return SendRequest<T>(httpClient, new HttpRequestMessage(HttpMethod.Post, uri));
        }

        public Task<T> Post<T>(HttpClient httpClient, string uri, object value)
        {
            // The value is serialized as JSON, so a bare int becomes a body such as 3.
            return SendRequest<T>(httpClient, new HttpRequestMessage(HttpMethod.Post, uri) { Content = JsonContent.Create(value) });
        }

        public Task<T> Put<T>(HttpClient httpClient, string uri, object value)
        {
            return SendRequest<T>(httpClient, new HttpRequestMessage(HttpMethod.Put, uri) { Content = JsonContent.Create(value) });
        }

        private async Task<T> SendRequest<T>(HttpClient httpClient, HttpRequestMessage request)
        {
            var token = await _localStorageService.GetItemAsync<string>("token");

            if (!string.IsNullOrEmpty(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            using var response = await httpClient.SendAsync(request);

            // NavigateTo resolves the relative "logout" against the app's base address. The
            // default returned is null for reference types and false or 0 for value types. A bool
            // caller therefore cannot tell a 401 from a false answer.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                _navigationManager.NavigateTo("logout");
                return default;
            }

            // Any other non-success status throws, with the response body text as the message.
            // That text may be empty.
            if (!response.IsSuccessStatusCode)
                throw new Exception(await response.Content.ReadAsStringAsync());

            // The body must be JSON for T; for example, a byte[] is read from a base64 string. The
            // response is disposed only after this read completes.
            return await response.Content.ReadFromJsonAsync<T>();
        }
    }
}
