/*
 * Downloads a signing document as a byte array through a GET on the "ClientFirma" named client,
 * keyed by negocioId.
 */
using Application.DTO;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Client.Services
{
    public class FirmaService : IFirmaService
    {
        private IHttpService _httpService;
        private HttpClient _httpClient;
        private string _prefijo;


        public FirmaService(
            IHttpService httpService, IHttpClientFactory httpClientFactory)
        {
            _httpService = httpService;
            _httpClient = httpClientFactory.CreateClient("ClientFirma");
            _prefijo = "";
        }


        public async Task<byte[]> GetDocumentoFirmaAsync(string negocioId)
        {


            // negocioId is joined into the path as given; converting the response body into byte[]
            // is left to IHttpService.Get.
            return await _httpService.Get<byte[]>(_httpClient, _prefijo + "/api/v1/Firma/" + negocioId + "/Documento");
        }
    }
}
