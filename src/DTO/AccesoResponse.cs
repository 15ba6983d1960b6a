/*
 * Answer to a request for a code: whether it was granted, and the server's message.
 */
namespace Application.DTO
{
    public class AccesoResponse
    {
        public bool Concedido { get; set; }
        public string Descripcion { get; set; }
    }
}
