using Application.DTO;
using Domain.Constants;
using JalriVia.PlataformaIDI.Domain.Core.Models;
using Microsoft.Extensions.Configuration;
using System.Threading.Tasks;

namespace Client.Services
{
    public interface IDocumentService
    {
        /// <summary>
        /// Fetches one document by its identifier.
        /// </summary>
        Task<DocumentosDTO> GetDocumento(string id);        
    }
    
}
