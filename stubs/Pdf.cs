// Stand-in for the portal's server: makes the plain one-page PDFs it serves.
using System.Text;

namespace Stubs
{
    public static class Pdf
    {
        /// <summary>
        /// The action's document: its name, the answer once filled in, and the signature line
        /// when signed.
        /// </summary>
        public static byte[] Documento(Proceso proceso, Accion accion, bool firmado)
        {
            var lineas = new List<string> { accion.DocumentosAccion.Last().Nombre, accion.Titulo };
            if (accion.Respuesta is not null)
                lineas.Add("Respuesta: " + accion.Respuesta);
            if (firmado)
                lineas.Add($"Firmado por {proceso.Dni} el {accion.EstadosAccion.Last(e => e.Maestra_EstadosAccionesId == 3).FechaInicio:G}");
            return Crear(lineas);
        }

        private static byte[] Crear(IEnumerable<string> lineas)
        {
            var texto = string.Join(" ", lineas.Select(l => "(" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '"));
            var contenido = $"BT /F1 14 Tf 50 800 Td 20 TL {texto} ET";
            var objetos = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                $"<< /Length {contenido.Length} >>\nstream\n{contenido}\nendstream",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var posiciones = new List<int>();
            for (var i = 0; i < objetos.Length; i++)
            {
                posiciones.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objetos[i]}\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append($"xref\n0 {objetos.Length + 1}\n0000000000 65535 f \n");
            posiciones.ForEach(p => pdf.Append($"{p:D10} 00000 n \n"));
            pdf.Append($"trailer\n<< /Size {objetos.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            // Latin-1 keeps one byte per character, so the offsets above hold for accented text.
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }
    }
}
