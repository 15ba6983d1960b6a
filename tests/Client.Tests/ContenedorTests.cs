/*
 * Opens the signing and questionnaire container through the whole App. With a token for this
 * process, the address returned by the server's POST becomes the frame's src. With a token for
 * another process, the token is removed and the browser lands on the code page.
 */
using System;
using System.Linq;
using Bunit;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The signing and questionnaire container: the server's page in a frame, behind Main's check.
    /// </summary>
    public class ContenedorTests : Portal
    {
        [Theory]
        [InlineData("Firma", "Firma")]
        [InlineData("Cuestionario", "Cumplimentar")]
        public void MuestraLaPaginaDelServidorEnUnMarco(string contenedor, string llamada)
        {
            ConToken(Id);
            Servidor.Respuestas[$"POST /api/v1/Proceso/{Id}/Accion/2/{llamada}"] = "http://servicio/pagina/2";

            var cut = Abrir($"Contenedor/{contenedor}/{Id}/2");

            cut.WaitForAssertion(() => Assert.Equal("http://servicio/pagina/2", cut.Find("iframe").GetAttribute("src")));
        }

        [Fact]
        public void ConTokenDeOtroProcesoCierraSesionYVaACodigo()
        {
            ConToken(Guid.NewGuid());

            Abrir($"Contenedor/Firma/{Id}/2");

            Esperar(() => Visitadas.Contains($"codigo/{Id}"));
            Assert.NotEmpty(JSInterop.Invocations["localStorage.removeItem"]);
            // Nothing reached Servidor: a token for another process stops the page before any
            // server call.
            Assert.Empty(Servidor.Peticiones);
        }
    }
}
