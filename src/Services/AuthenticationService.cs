/*
 * Signs the user in and out of the client. LoginAsync posts the DNI and code to the authenticate
 * endpoint of the process id on the "ClientIDI" client, keeps the response in AuthResponse and,
 * when access is granted, stores the JWT under the "token" key in local storage. Logout clears
 * AuthResponse and removes that key. Both then call Notify on the authentication state provider so
 * that components see the new state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;

using Blazored.LocalStorage;

using System;
using System.Net.Http;
using System.Threading.Tasks;

using Application.DTO;

using Client.Auth;

namespace Client.Services
{
    public class AuthenticationService : IAuthenticationService
    {
        private readonly AuthenticationStateProvider _customAuthenticationProvider;
        private IHttpService _httpService;
        private NavigationManager _navigationManager;
        private ILocalStorageService _localStorageService;
        private HttpClient _httpClient;
        /// <summary>
        /// Always empty, so request paths stay relative to the named client's base address.
        /// </summary>
        private string _prefijo;

        /// <summary>
        /// Last login response; null before any login and after Logout.
        /// </summary>
        public AuthenticateResponseDTO AuthResponse { get; private set; }

        public AuthenticationService(
            IHttpService httpService,
            NavigationManager navigationManager,
            ILocalStorageService localStorageService,
            AuthenticationStateProvider customAuthenticationProvider,
            IHttpClientFactory httpClientFactory)
        {
            _httpService = httpService;
            _navigationManager = navigationManager;
            _localStorageService = localStorageService;
            _customAuthenticationProvider = customAuthenticationProvider;

            // Named client whose configuration comes from registration elsewhere; the same name is
            // used by CodeService and DocumentService.
            _httpClient = httpClientFactory.CreateClient("ClientIDI");

            _prefijo = "";
        }

        public async Task<AuthenticateResponseDTO> LoginAsync(AuthenticateRequestDTO model, string id)

        {
            AuthResponse = await _httpService.Post<AuthenticateResponseDTO>(_httpClient,
                                                                                                            _prefijo + "/api/v1/proceso/" + id + "/authenticate", model);
            // The token is stored and the state refreshed only for a granted login; a refused
            // response is still returned to the caller.
            if (AuthResponse.Concedido)
            {
                // The registered AuthenticationStateProvider must be a
                // CustomAuthenticationProvider, since the "as" cast would otherwise yield null and
                // the next call would throw.
                await _localStorageService.SetItemAsync("token", AuthResponse.JwtToken);
                (_customAuthenticationProvider as CustomAuthenticationProvider).Notify();
            }

            return AuthResponse;
        }
        public async Task Logout()
        {
            AuthResponse = null;
            await _localStorageService.RemoveItemAsync("token");

            (_customAuthenticationProvider as CustomAuthenticationProvider).Notify();
        }
    }
}
