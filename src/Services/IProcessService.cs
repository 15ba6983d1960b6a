/*
 * Declares client operations on a process, keyed by a string id, and its actions, keyed by an int
 * id: listing actions, reading the process and an action's MaestraAcciones type, posting state
 * changes, posting firma and cumplimentar actions, generating a document and fetching its bytes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Application.DTO;
using JalriVia.PlataformaIDI.Domain.Constants;

namespace Client.Services
{
    public interface IProcessService
    {
        Task<IEnumerable<AccionesDTO>> GetAccionesByProcessId(string id);
        Task<ProcesosDTO> GetProceso(string id);
        Task<bool> PostEstadoAccion(string procesoId, int accionId, MaestraEstadosAcciones maestraEstadosAcciones);
        Task<bool> PostEstadoProceso(string procesoId, MaestraEstadosProcesos maestraEstadosProcesos);
        Task<string> PostAccionFirma(string procesoId, int accionId);
        Task<string> PostAccionCumplimentar(string procesoId, int accionId);
        Task<byte[]> GetAccionDocumentoFirma(string procesoId, int accionId);
        Task<MaestraAcciones> GetTipoAccionAsync(string procesoId, int accionId);
        Task<bool> PostAccionGenerarDocumentoAsync(string procesoId, int accionId);
    }
}
