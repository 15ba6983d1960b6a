/*
 * Declares generic GET, POST and PUT helpers that take the HttpClient on each call and return a T;
 * Post comes with and without a body object.
 */
using Client.Auth;
using System.Net.Http;
using Client.Helpers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Blazored.LocalStorage;
using Serilog;

namespace Client.Services
{
    public interface IHttpService
    {
        Task<T> Get<T>(HttpClient httpClient, string uri);
        Task<T> Post<T>(HttpClient httpClient, string uri);
        Task<T> Post<T>(HttpClient httpClient, string uri, object value);
        Task<T> Put<T>(HttpClient httpClient, string uri, object value);
    }
}
