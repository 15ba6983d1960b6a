/*
 * Has no members. Program registers it against CuestionarioService.
 */
namespace Client.Services
{
    public interface ICuestionarioService
    {
    }
}
