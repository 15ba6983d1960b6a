/*
 * Declares async retrieval of a DocumentosDTO for a string id.
 */
using Application.DTO;
using Microsoft.Extensions.Configuration;
using System.Threading.Tasks;

namespace Client.Services
{
    public interface IDocumentService
    {
        Task<DocumentosDTO> GetDocumento(string id);        
    }
    
}
