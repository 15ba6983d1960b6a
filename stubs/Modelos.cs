// Stand-in for the portal's server: its in-memory data, read from datos.json.
namespace Stubs
{
    public class Proceso
    {
        public Guid Id { get; set; }
        public string Dni { get; set; }
        public string Telefono { get; set; }
        public string Nombre { get; set; }
        public string Apellido1 { get; set; }
        public string Apellido2 { get; set; }
        public DateTime FechaCaducidad { get; set; }
        public List<Accion> Acciones { get; set; }
        public List<Estado> Estados { get; } = new();
        public string Codigo { get; set; }
    }

    public class Accion
    {
        public int Id { get; set; }
        public string Titulo { get; set; }
        public int Orden { get; set; }
        public bool EsOpcional { get; set; }
        public int TipoAccion { get; set; }
        public string NegocioId { get; set; }
        public List<Documento> DocumentosAccion { get; set; }
        public List<Estado> EstadosAccion { get; set; }
        public string Respuesta { get; set; }
    }

    public record Documento(string DocumentoId, string Nombre);
    public record Estado(int Maestra_EstadosAccionesId, string Titulo, DateTime FechaInicio);
    public record Credenciales(string Dni, string Codigo);
}
