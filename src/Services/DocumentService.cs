/*
 * Fetches a document description by id as DocumentosDTO through a GET on the "ClientIDI" client.
 */
using Application.DTO;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Client.Services
{
    public class DocumentService : IDocumentService
    {
        private IHttpService _httpService;
        private HttpClient _httpClient;
        private string _prefijo;


        public DocumentService(
            IHttpService httpService, IHttpClientFactory httpClientFactory)
        {
            _httpService = httpService;
            _httpClient = httpClientFactory.CreateClient("ClientIDI");
            _prefijo = "";
        }


        public async Task<DocumentosDTO> GetDocumento(string id)
        {
            // Parsing of the response body into DocumentosDTO, and handling of errors, are left to
            // IHttpService.Get.
            return await _httpService.Get<DocumentosDTO>(_httpClient, _prefijo + "/api/v1/Documento/" + id);
        }
    }
}
