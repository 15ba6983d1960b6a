/*
 * A document's bytes. System.Text.Json reads Fichero from a base64 JSON string.
 */
namespace Application.DTO
{
    public class DocumentosDTO
    {
        public byte[] Fichero { get; set; }
    }
}
