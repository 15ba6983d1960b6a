using System.Text.RegularExpressions;

namespace Client.Helpers
{
    /// <summary>
    /// Comprueba la letra de control de un DNI (8 cifras y letra) o de un NIE (X, Y o Z, 7 cifras
    /// y letra), sin distinguir mayúsculas.
    /// </summary>
    public class NumeroNif
    {
        private const string Letras = "TRWAGMYFPDXBNJZSQVHLCKE";

        public bool EsCorrecto { get; private set; }

        public static NumeroNif CompruebaNif(string nif)
        {
            var valor = nif.ToUpperInvariant();
            var resultado = new NumeroNif();

            if (Regex.IsMatch(valor, "^([0-9]{8}|[XYZ][0-9]{7})[A-Z]$"))
            {
                // En el NIE la letra inicial vale 0, 1 o 2 delante de las cifras.
                var prefijo = "XYZ".IndexOf(valor[0]);
                var numero = int.Parse(prefijo >= 0 ? prefijo + valor[1..8] : valor[..8]);
                resultado.EsCorrecto = Letras[numero % 23] == valor[8];
            }

            return resultado;
        }
    }
}
