/*
 * The sign-in answer. When access is granted, JwtToken is what gets stored under "token".
 */
namespace Application.DTO
{
    public class AuthenticateResponseDTO
    {
        public bool Concedido { get; set; }
        public string Descripcion { get; set; }
        public string JwtToken { get; set; }
    }
}
