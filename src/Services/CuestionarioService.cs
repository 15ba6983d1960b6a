/*
 * Holds an IHttpService and the "ClientCuestionario" named client for questionnaire calls; the
 * class defines no request methods yet.
 */
using Application.DTO;
using System.Net.Http;
using System.Net.Http.Json;

namespace Client.Services
{
    public class CuestionarioService : ICuestionarioService
    {
        private IHttpService _httpService;
        private HttpClient _httpClient;
        private string _prefijo;


        public CuestionarioService(
            IHttpService httpService, IHttpClientFactory httpClientFactory)
        {
            _httpService = httpService;
            // A different named client from the authentication and document services.
            _httpClient = httpClientFactory.CreateClient("ClientCuestionario");
            _prefijo = "";
        }
    }
}
