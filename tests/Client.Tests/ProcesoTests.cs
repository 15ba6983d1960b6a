/*
 * Drives Main, the process page, through the real App against Servidor's answers. AbrirProceso
 * stores a token, the person, the action list and the /Estado answer, then renders again until
 * Main has filled Proceso and Acciones. Tests then press a row's button with Pulsar and watch the
 * requests, the visited addresses or the saveAsFile call. Accion shapes an action as the server
 * sends it, with a state history that starts at Pendiente. The theories check how an action's type
 * and states choose its button, whether it is listed and when the completed view appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bunit;
using Xunit;
using MainPage = Client.Pages.Main.Main;

namespace Client.Tests
{
    /// <summary>
    /// The process page (Main): seeing it, each action's button and the completed view.
    /// </summary>
    public class ProcesoTests : Portal
    {
        /// <summary>
        /// State ids as Accion sends them in maestra_EstadosAccionesId, and action type ids for
        /// tipoAccion.
        /// </summary>
        private const int Pendiente = 1, Descargado = 2, Firmado = 3, Cumplimentado = 4, DocumentoGenerado = 5;
        private const int Descargar = 1, Firmar = 2, Cumplimentar = 3, CumplimentarYFirmar = 4;
        private static readonly byte[] Pdf = { 0x25, 0x50, 0x44, 0x46 };
        private string Api => $"/api/v1/Proceso/{Id}";

        /// <summary>
        /// Every field derives from id: Accion(2, Firmar, false, Firmado) gives titulo "Acción 2",
        /// negocioId "neg-2", one document "doc-2" named "Documento 2.pdf", and states Pendiente
        /// then Firmado.
        /// </summary>
        private static object Accion(int id, int tipo, bool esOpcional, params int[] estados) => new
        {
            id,
            titulo = "Acción " + id,
            orden = id,
            esOpcional,
            tipoAccion = tipo,
            negocioId = "neg-" + id,
            documentosAccion = new[] { new { documentoId = "doc-" + id, nombre = $"Documento {id}.pdf" } },
            estadosAccion = estados.Prepend(Pendiente).Select(e => new { maestra_EstadosAccionesId = e, titulo = "Estado " + e, fechaInicio = DateTime.Now }),
        };

        /// <summary>
        /// Opens index/{Id} signed in, with these actions on the server, and renders it again once
        /// Main's loaders have filled it.
        /// </summary>
        private IRenderedComponent<MainPage> AbrirProceso(params object[] acciones)
        {
            ConToken(Id);
            Servidor.Respuestas["GET " + Api] = new { nombre = "Ana", apellido1 = "Ruiz", apellido2 = "García", fechaCaducidad = new DateTime(2027, 6, 30, 23, 59, 0) };
            Servidor.Respuestas["GET " + Api + "/Acciones"] = acciones;
            // Main reports the visit with this POST; the first test checks its body.
            Servidor.Respuestas["POST " + Api + "/Estado"] = true;
            // Any saveAsFile arguments are accepted so Guardado can read the saved bytes
            // afterwards.
            JSInterop.SetupModule("./js/OpenFile.js").SetupVoid("saveAsFile", _ => true).SetVoidResult();

            var main = Abrir($"index/{Id}").FindComponent<MainPage>();
            RenderizarHasta(main, () => main.Instance.Proceso != null && main.Instance.Acciones != null);
            return main;
        }

        /// <summary>
        /// Renders Main again until the condition holds; a render that meets Main's maps while its
        /// loader is still filling them is tried again.
        /// </summary>
        private static void RenderizarHasta(IRenderedComponent<MainPage> main, Func<bool> condicion) => Esperar(() =>
        {
            try
            {
                main.Render();
                return condicion();
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
        });

        /// <summary>
        /// Clicks the first button in the last div.row whose text contains the document name.
        /// </summary>
        private static void Pulsar(IRenderedComponent<MainPage> main, string documento) =>
            main.FindAll("div.row").Last(f => f.TextContent.Contains(documento)).QuerySelector("button").Click();

        /// <summary>
        /// The bytes are the second argument of saveAsFile; Single fails if the file was saved more
        /// than once or not at all.
        /// </summary>
        private byte[] Guardado() => (byte[])JSInterop.Invocations["saveAsFile"].Single().Arguments[1];

        [Fact]
        public void VerProceso_SaludaListaLasAccionesYRegistraPresentado()
        {
            var main = AbrirProceso(Accion(1, Descargar, false), Accion(2, Firmar, false), Accion(3, Cumplimentar, true));

            Assert.Contains("Bienvenido/a, Ana Ruiz García.", main.Markup);
            // Only mandatory actions are listed, so optional action 3 has a button but no list
            // entry; each entry is the title, two spaces and the document name without .pdf.
            Assert.Equal(new[] { "Acción 1  Documento 1", "Acción 2  Documento 2" }, main.FindAll("li").Select(li => li.TextContent));
            Assert.Equal(new[] { "Descargar", "Firmar", "Cumplimentar" }, main.FindAll("button").Select(b => b.TextContent));
            Assert.Contains(new DateTime(2027, 6, 30, 23, 59, 0).ToString("U"), main.Markup);
            // Body 1 is what Main sends to /Estado when the page is shown.
            Assert.Contains($"POST {Api}/Estado 1", Servidor.Peticiones);
        }

        [Fact]
        public void VerProceso_ObligatoriaSinDocumentoTodaviaSeListaConSuTitulo()
        {
            // A bare action with no documents, no optional flag and one Pendiente state, so the
            // missing fields take their defaults.
            var main = AbrirProceso(new { id = 1, titulo = "Acción 1", orden = 1, tipoAccion = Firmar, documentosAccion = new object[0], estadosAccion = new[] { new { maestra_EstadosAccionesId = Pendiente } } });

            Assert.Equal("Acción 1  ", main.Find("li").TextContent);
        }

        [Theory]
        [InlineData("index", true)]
        [InlineData("main", false)]
        public void VerProceso_SinTokenDeEsteProcesoVaACodigo(string ruta, bool conTokenDeOtro)
        {
            // The index row has a token for another process and expects it removed; the main row
            // has no token, so nothing is removed.
            if (conTokenDeOtro)
                ConToken(Guid.NewGuid());

            Abrir($"{ruta}/{Id}");

            Esperar(() => Visitadas.Contains($"codigo/{Id}"));
            Assert.Equal(conTokenDeOtro, JSInterop.Invocations["localStorage.removeItem"].Any());
        }

        [Fact]
        public void Descargar_GuardaElPdfRegistraDescargadoYSePoneVerde()
        {
            // Document downloads answer an object whose fichero bytes System.Text.Json sends as a
            // base64 string.
            Servidor.Respuestas["GET /api/v1/Documento/doc-1"] = new { fichero = Pdf };
            Servidor.Respuestas[$"POST {Api}/Accion/1/Estado"] = true;
            var main = AbrirProceso(Accion(1, Descargar, false));

            Pulsar(main, "Documento 1");

            main.WaitForAssertion(() => Assert.StartsWith("background:green", main.Find("button").GetAttribute("style")));
            Assert.Equal(Pdf, Guardado());
            // Body 2 records Descargado for action 1 after the save.
            Assert.Contains($"POST {Api}/Accion/1/Estado 2", Servidor.Peticiones);
        }

        [Theory]
        [InlineData(Firmar, "Contenedor/Firma")]
        [InlineData(Cumplimentar, "Contenedor/Cuestionario")]
        [InlineData(CumplimentarYFirmar, "Contenedor/Cuestionario")]
        public void Pendiente_VaAlContenedor(int tipo, string contenedor)
        {
            // With only Pendiente, each type opens its container; CumplimentarYFirmar starts at
            // the questionnaire.
            var main = AbrirProceso(Accion(2, tipo, false));

            Pulsar(main, "Documento 2");

            Esperar(() => Visitadas.Contains($"{contenedor}/{Id}/2"));
        }

        [Theory]
        [InlineData(Firmar, "GET /api/v1/Firma/neg-2/Documento", Firmado)]
        [InlineData(Cumplimentar, "GET /api/v1/Documento/doc-2", Cumplimentado)]
        [InlineData(CumplimentarYFirmar, "GET /api/v1/Firma/neg-2/Documento", Cumplimentado, DocumentoGenerado, Firmado)]
        public void Terminada_DescargaSuDocumento(int tipo, string documento, params int[] estados)
        {
            // The Firma endpoint answers with the bytes themselves, the Documento endpoint with an
            // object holding them.
            Servidor.Respuestas[documento] = documento.Contains("Firma") ? Pdf : new { fichero = Pdf };
            var main = AbrirProceso(Accion(2, tipo, false, estados));

            Pulsar(main, "Documento 2");

            Esperar(() => JSInterop.Invocations["saveAsFile"].Any());
            Assert.Equal(Pdf, Guardado());
            Assert.Contains(documento, Servidor.Peticiones);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CumplimentarYFirmar_GeneraElDocumentoAntesDeFirmar(bool generado)
        {
            Servidor.Respuestas[$"POST {Api}/Accion/4/GenerarDocumento"] = generado;
            // Cumplimentado but not yet DocumentoGenerado, so the press must generate the document
            // first.
            var main = AbrirProceso(Accion(4, CumplimentarYFirmar, false, Cumplimentado));

            Pulsar(main, "Documento 4");

            Esperar(() => Servidor.Peticiones.Contains($"POST {Api}/Accion/4/GenerarDocumento"));
            // History holds the opening index visit; the signing container adds a second entry
            // only when GenerarDocumento answers true.
            Esperar(() => Visitadas.Count() == (generado ? 2 : 1));
            Assert.Equal(generado, Visitadas.Contains($"Contenedor/Firma/{Id}/4"));
        }

        [Fact]
        public void SinElProceso_LasAccionesSeMuestranSinLaFecha()
        {
            ConToken(Id);
            // The GET for the process itself is left unanswered, so Servidor returns 404 for it.
            Servidor.Respuestas["GET " + Api + "/Acciones"] = new[] { Accion(1, Descargar, false) };

            var main = Abrir($"index/{Id}").FindComponent<MainPage>();

            // Only the actions load here, so the wait is on the single action's button.
            RenderizarHasta(main, () => main.FindAll("button").Count == 1);
            Assert.DoesNotContain("Recuerda que tienes hasta", main.Markup);
        }

        [Fact]
        public void Completado_CuandoTodasLasObligatoriasEstanTerminadas()
        {
            // Every mandatory action has its finishing states; optional action 5 is still
            // Pendiente and does not block completion.
            var main = AbrirProceso(Accion(1, Descargar, false, Descargado), Accion(2, Firmar, false, Firmado),
                Accion(3, Cumplimentar, false, Cumplimentado), Accion(4, CumplimentarYFirmar, false, Cumplimentado, DocumentoGenerado, Firmado),
                Accion(5, Descargar, true));

            Assert.Contains("Proceso completado", main.Markup);
            Assert.Contains("Enhorabuena, Ana Ruiz García.", main.Markup);
        }

        /// <summary>
        /// Each row pairs a type and its states with whether the action still counts as pending.
        /// Firmar with only Descargado stays pending. CumplimentarYFirmar with Firmado alone or
        /// Cumplimentado alone stays pending, and with all three states it is finished.
        /// </summary>
        [Theory]
        [InlineData(Descargar, false, Descargado)]
        [InlineData(Firmar, false, Firmado)]
        [InlineData(Firmar, true, Descargado)]
        [InlineData(Cumplimentar, false, Cumplimentado)]
        [InlineData(CumplimentarYFirmar, false, Cumplimentado, DocumentoGenerado, Firmado)]
        [InlineData(CumplimentarYFirmar, true, Firmado)]
        [InlineData(CumplimentarYFirmar, true, Cumplimentado)]
        public void IsAccionFinalizada_SegunSuTipo(int tipo, bool pendiente, params int[] estados)
        {
            // Action 2 stays Pendiente, so the process is never complete and only action 1's
            // states decide whether Documento 1 is listed.
            var main = AbrirProceso(Accion(1, tipo, false, estados), Accion(2, Descargar, false));

            Assert.Equal(pendiente, main.FindAll("li").Any(li => li.TextContent.Contains("Documento 1")));
            Assert.DoesNotContain("Proceso completado", main.Markup);
        }
    }
}
