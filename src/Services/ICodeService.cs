/*
 * Declares one async call that sends a code for an id and dni, returning AccesoResponse.
 */
using Application.DTO;
using Blazored.LocalStorage;
using Microsoft.Extensions.Configuration;
using Serilog;
using System.Threading.Tasks;

namespace Client.Services
{
    public interface ICodeService
    {
        Task<AccesoResponse> SendCodeAsync(string id, string dni);
    }    
}
