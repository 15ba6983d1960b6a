/*
 * The name, two surnames and expiry date returned for a process.
 */
using System;

namespace Application.DTO
{
    public class ProcesosDTO
    {
        public string Nombre { get; set; }
        public string Apellido1 { get; set; }
        public string Apellido2 { get; set; }
        public DateTime FechaCaducidad { get; set; }
    }
}
