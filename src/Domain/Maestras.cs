/*
 * Fixed catalogues of action types, action states and process states, each a closed set of
 * instances whose numeric ids travel to and from the server. Enumeration.From turns an id back
 * into an instance and throws ArgumentException for any id that is not listed. ToString gives the
 * field name, since each Name is taken with nameof.
 */
using JalriVia.Domain.Core;

namespace JalriVia.PlataformaIDI.Domain.Constants
{
    /// <summary>
    /// Ids 1 to 4. ProcessService.GetTipoAccionAsync resolves the server's number against this set,
    /// so an answer of 5 throws.
    /// </summary>
    public class MaestraAcciones : Enumeration<MaestraAcciones>
    {
        public static readonly MaestraAcciones Descargar = new(1, nameof(Descargar));
        public static readonly MaestraAcciones Firmar = new(2, nameof(Firmar));
        public static readonly MaestraAcciones Cumplimentar = new(3, nameof(Cumplimentar));
        public static readonly MaestraAcciones CumplimentarYFirmar = new(4, nameof(CumplimentarYFirmar));

        /// <summary>
        /// The private constructor leaves the public static fields as the only instances. Those
        /// fields are exactly what From reads through reflection.
        /// </summary>
        private MaestraAcciones(int id, string name) : base(id, name) { }
    }

    public class MaestraEstadosAcciones : Enumeration<MaestraEstadosAcciones>
    {
        /// <summary>
        /// Ids 1 to 5. For example, From(3) gives Firmado, whose ToString is "Firmado".
        /// </summary>
        public static readonly MaestraEstadosAcciones Pendiente = new(1, nameof(Pendiente));
        public static readonly MaestraEstadosAcciones Descargado = new(2, nameof(Descargado));
        public static readonly MaestraEstadosAcciones Firmado = new(3, nameof(Firmado));
        public static readonly MaestraEstadosAcciones Cumplimentado = new(4, nameof(Cumplimentado));
        public static readonly MaestraEstadosAcciones DocumentoGenerado = new(5, nameof(DocumentoGenerado));

        private MaestraEstadosAcciones(int id, string name) : base(id, name) { }
    }

    public class MaestraEstadosProcesos : Enumeration<MaestraEstadosProcesos>
    {
        /// <summary>
        /// There is only one process state, so From(2) on this type throws.
        /// </summary>
        public static readonly MaestraEstadosProcesos Presentado = new(1, nameof(Presentado));

        private MaestraEstadosProcesos(int id, string name) : base(id, name) { }
    }
}
