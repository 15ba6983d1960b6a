/*
 * One step of a process as the client receives it, with its documents and the states it has passed
 * through. Each state carries an id, a title and a start date. DocumentosAccion and EstadosAccion
 * stay null when the JSON leaves them out.
 */
using System;
using System.Collections.Generic;

namespace Application.DTO
{
    public class AccionesDTO
    {
        public int Id { get; set; }
        public string Titulo { get; set; }
        public int Orden { get; set; }
        public bool EsOpcional { get; set; }
        /// <summary>
        /// Id de MaestraAcciones.
        /// </summary>
        public int TipoAccion { get; set; }
        public string NegocioId { get; set; }
        /// <summary>
        /// Each document is named by an id and a display name.
        /// </summary>
        public List<DocumentosAccionDTO> DocumentosAccion { get; set; }
        public List<EstadosAccionDTO> EstadosAccion { get; set; }
        /// <summary>
        /// Último estado registrado en el cliente; el servidor nunca lo envía.
        /// </summary>
        public int UltimoEstadoCliente { get; set; }
    }

    public class DocumentosAccionDTO
    {
        public string DocumentoId { get; set; }
        public string Nombre { get; set; }
    }

    public class EstadosAccionDTO
    {
        public int Maestra_EstadosAccionesId { get; set; }
        public string Titulo { get; set; }
        public DateTime FechaInicio { get; set; }
    }
}
