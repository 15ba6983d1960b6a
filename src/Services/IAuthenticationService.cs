/*
 * Declares client authentication: logging in with a request DTO plus an id, logging out, and
 * reading the AuthResponse property.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Blazored.LocalStorage;
using Application.DTO;
using Microsoft.AspNetCore.Components;

namespace Client.Services
{
    public interface IAuthenticationService
    {
        AuthenticateResponseDTO AuthResponse { get; }
        Task<AuthenticateResponseDTO> LoginAsync(AuthenticateRequestDTO model, string id);
        Task Logout();
    }
}
