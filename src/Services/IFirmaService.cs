/*
 * Declares one async call returning a document's raw bytes for a negocioId.
 */
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using System.Threading.Tasks;

namespace Client.Services
{
    public interface IFirmaService
    {        
        Task<byte[]> GetDocumentoFirmaAsync(string negocioId);
      
       
    }
}
