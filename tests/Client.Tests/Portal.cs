/*
 * Each test runs against the program's real service registration with fixed addresses, every
 * HttpClient's primary handler swapped for Servidor, and browser calls answered loosely by bUnit.
 * Tests store answers in Servidor.Respuestas and a token with ConToken, then call Abrir to
 * navigate and render App. They poll with Esperar for outcomes that arrive asynchronously, and
 * Servidor keeps each request so tests can assert on what was sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Bunit;
using Bunit.TestDoubles;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;

namespace Client.Tests
{
    /// <summary>
    /// The program's own wiring (Program.ConfigureServices and App), with only the server's
    /// answers (Servidor) and the browser (bUnit's JS interop) stood in.
    /// </summary>
    public abstract class Portal : BunitContext
    {
        protected static readonly Guid Id = Guid.Parse("3f2504e0-4f89-41d3-9a0c-0305e82c3301");
        /// <summary>
        /// Each test gets a fresh Servidor because xUnit builds a new class instance per test, so
        /// answers and the request log do not carry over.
        /// </summary>
        protected readonly Servidor Servidor = new();

        protected Portal()
        {
            DefaultWaitTimeout = TimeSpan.FromSeconds(5);
            // Loose mode answers unconfigured JS calls with default values, so without ConToken
            // localStorage.getItem yields no token.
            JSInterop.Mode = JSRuntimeMode.Loose;
            var direcciones = new Dictionary<string, string> { ["ClientIDI"] = "http://idi/", ["ClientFirma"] = "http://firma/", ["ClientCuestionario"] = "http://cuestionario/" };
            Program.ConfigureServices(Services, new ConfigurationBuilder().AddInMemoryCollection(direcciones).Build());
            // Added after ConfigureServices so it reaches every named client that call registered,
            // sending their requests to Servidor instead of the network.
            Services.ConfigureAll<HttpClientFactoryOptions>(o => o.HttpMessageHandlerBuilderActions.Add(b => b.PrimaryHandler = Servidor));
        }

        protected BunitNavigationManager Navegador => Services.GetRequiredService<BunitNavigationManager>();

        protected IEnumerable<string> Visitadas => Navegador.History.Select(h => h.Uri);

        protected IRenderedComponent<App> Abrir(string direccion)
        {
            // Navigate first so App's router sees the target address on its first render.
            Navegador.NavigateTo(direccion);
            return Render<App>();
        }

        /// <summary>
        /// The browser's local storage holds a token for that process, ending at exp.
        /// </summary>
        protected void ConToken(Guid id, DateTimeOffset? exp = null)
        {
            JSInterop.Setup<string>("localStorage.getItem", "token").SetResult(Jwt(id, exp ?? DateTimeOffset.Now.AddMinutes(10)));
        }

        protected static string Jwt(Guid id, DateTimeOffset exp)
        {
            var carga = JsonSerializer.SerializeToUtf8Bytes(new { id = id.ToString(), exp = exp.ToUnixTimeSeconds() });
            // Base64url without padding, as JWT payloads use: '=' is trimmed, '+' becomes '-' and
            // '/' becomes '_'. The header and signature parts are fixed text, and exp is in Unix
            // seconds.
            return "e30." + Convert.ToBase64String(carga).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".firma";
        }

        protected static void Esperar(Func<bool> condicion)
        {
            var limite = DateTime.Now.AddSeconds(5);
            // The condition is tested before any sleep, so one that is already true returns at
            // once; otherwise it is polled every 10 ms until five seconds pass.
            while (!condicion())
            {
                if (DateTime.Now > limite)
                    throw new TimeoutException();
                Thread.Sleep(10);
            }
        }
    }

    /// <summary>
    /// The server's answers: "METHOD /path" gives a JSON value, or an HttpStatusCode; anything
    /// else is 404. Every request is kept as "METHOD /path body".
    /// </summary>
    public class Servidor : HttpMessageHandler
    {
        public readonly Dictionary<string, object> Respuestas = new();
        private readonly List<string> peticiones = new();

        /// <summary>
        /// Returns a copy taken under the lock, since requests can be recorded from other threads
        /// while a test reads.
        /// </summary>
        public string[] Peticiones { get { lock (peticiones) return peticiones.ToArray(); } }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var clave = request.Method + " " + request.RequestUri.AbsolutePath;
            var cuerpo = request.Content is null ? "" : await request.Content.ReadAsStringAsync(cancellationToken);
            // Trim drops the trailing space of bodiless requests: a GET is kept as "GET
            // /api/v1/Documento/doc-1", a POST with body 2 as "POST /path 2".
            lock (peticiones) peticiones.Add((clave + " " + cuerpo).Trim());

            if (!Respuestas.TryGetValue(clave, out var respuesta))
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            if (respuesta is HttpStatusCode estado)
                return new HttpResponseMessage(estado);
            // Any other value is sent as JSON: true gives the body true, a string gives a JSON
            // string.
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = JsonContent.Create(respuesta) };
        }
    }
}
