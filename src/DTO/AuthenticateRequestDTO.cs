/*
 * The DNI and verification code posted to sign in, sent as dni and codigo.
 */
namespace Application.DTO
{
    public class AuthenticateRequestDTO
    {
        public string Dni { get; set; }
        public string Codigo { get; set; }
    }
}
