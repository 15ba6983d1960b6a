/*
 * Asks the server to send an access code for a process id and DNI by posting the DNI string to
 * that process's Acceso endpoint on the "ClientIDI" client.
 */
using Application.DTO;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Client.Services
{
    public class CodeService: ICodeService
    {
        private IHttpService _httpService;
        private HttpClient _httpClient;
        private string _prefijo;


        public CodeService(
            IHttpService httpService, IHttpClientFactory httpClientFactory)
        {
            _httpService = httpService;
            _httpClient = httpClientFactory.CreateClient("ClientIDI");
            _prefijo = "";            
        }


        public async Task<AccesoResponse> SendCodeAsync(string id, string dni)
        {
            // The id and path are joined by plain concatenation, so id is put into the path as
            // given.
            return await _httpService.Post<AccesoResponse>(_httpClient, _prefijo + "/api/v1/Proceso/" + id + "/Acceso", dni);
        }
    }
}
