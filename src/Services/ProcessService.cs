/*
 * Calls the process endpoints of the ClientIDI server through HttpService. Each path is built from
 * the process id and, for action routes, the action id. Every method inherits HttpService's
 * handling: the stored token sent as Bearer, a redirect to logout with a default result on 401,
 * and an exception on other failures.
 */
using Application.DTO;
using JalriVia.PlataformaIDI.Domain.Constants;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Client.Services
{
    public class ProcessService : IProcessService
    {
        private IHttpService _httpService;
        private HttpClient _httpClient;
        /// <summary>
        /// Prefixed to every path. Being empty, it leaves paths starting with /api/v1, which
        /// resolve against ClientIDI's base address.
        /// </summary>
        private string _prefijo;


        public ProcessService(
            IHttpService httpService, IHttpClientFactory httpClientFactory)
        {
            _httpService = httpService;
            _httpClient = httpClientFactory.CreateClient("ClientIDI");
            _prefijo = "";
        }

        public async Task<IEnumerable<AccionesDTO>> GetAccionesByProcessId(string id)
        {
            // The id is appended as given, without escaping. For example, id abc gives
            // /api/v1/Proceso/abc/Acciones.
            return await _httpService.Get<IEnumerable<AccionesDTO>>(_httpClient, _prefijo + "/api/v1/Proceso/" + id + "/Acciones");
        }

        public async Task<ProcesosDTO> GetProceso(string id)
        {
            return await _httpService.Get<ProcesosDTO>(_httpClient, _prefijo + "/api/v1/Proceso/" + id);
        }

        public async Task<bool> PostEstadoAccion(string procesoId, int accionId, MaestraEstadosAcciones maestraEstadosAcciones)
        {
            // The body is the state's Id; for example, Firmado sends 3. A 401 gives false.
            return await _httpService.Post<bool>(_httpClient, _prefijo + "/api/v1/Proceso/" + procesoId + "/Accion/" + accionId + "/Estado", maestraEstadosAcciones.Id);
        }

        public async Task<bool> PostEstadoProceso(string procesoId, MaestraEstadosProcesos maestraEstadosProcesos)
        {
            // Presentado sends 1 as the body.
            return await _httpService.Post<bool>(_httpClient, _prefijo + "/api/v1/Proceso/" + procesoId + "/Estado", maestraEstadosProcesos.Id);
        }

        public async Task<string> PostAccionFirma(string procesoId, int accionId)
        {
            // Returns the string the server answers with, or null after a 401.
            return await _httpService.Post<string>(_httpClient, _prefijo + "/api/v1/Proceso/" + procesoId + "/Accion/" + accionId + "/Firma");
        }

        public async Task<string> PostAccionCumplimentar(string procesoId, int accionId)
        {
            return await _httpService.Post<string>(_httpClient, _prefijo + "/api/v1/Proceso/" + procesoId + "/Accion/" + accionId + "/Cumplimentar");
        }

        public async Task<byte[]> GetAccionDocumentoFirma(string procesoId, int accionId)
        {
            // The server's JSON answer must be a base64 string for byte[] to deserialize.
            return await _httpService.Get<byte[]>(_httpClient, _prefijo + "/api/v1/Proceso/" + procesoId + "/Accion/" + accionId + "/DocumentoFirma");
        }

        public async Task<MaestraAcciones> GetTipoAccionAsync(string procesoId, int accionId)
        {
            // After a 401, Get<int> returns 0 and From(0) throws ArgumentException. So does any
            // number outside 1 to 4.
            return MaestraAcciones.From(await _httpService.Get<int>(_httpClient, _prefijo + "/api/v1/Proceso/" + procesoId + "/Accion/" + accionId + "/Tipo"));
        }

        public async Task<bool> PostAccionGenerarDocumentoAsync(string procesoId, int accionId)
        {
            return await _httpService.Post<bool>(_httpClient, _prefijo + "/api/v1/Proceso/" + procesoId + "/Accion/" + accionId + "/GenerarDocumento");
        }
    }
}
