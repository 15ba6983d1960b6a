/*
 * bUnit tests that open client pages at given addresses against a scripted server. The server's
 * canned answers are keyed by method and path, and it keeps each request it receives as a string.
 * The tests then check those requests, the navigations recorded and the localStorage calls seen
 * through JSInterop. The later tests call helpers and validators directly, with no page.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Claims;
using Bunit;
using Client.Auth;
using Client.Helpers;
using Client.Services;
using Client.Validators;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// Asking for a code, signing in, asking again and signing out, then the rules they rest on.
    /// </summary>
    public class AccesoTests : Portal
    {
        /// <summary>
        /// The keys must match the method and path exactly as the client sends them. Here Proceso
        /// is capitalised, while authenticate below uses a lowercase proceso.
        /// </summary>
        private string Acceso => $"POST /api/v1/Proceso/{Id}/Acceso";
        private string Authenticate => $"POST /api/v1/proceso/{Id}/authenticate";

        [Fact]
        public void Codigo_PideElCodigoYVaAlLogin()
        {
            // Only concedido is set, so descripcion arrives as null.
            Servidor.Respuestas[Acceso] = new { concedido = true };
            var cut = Abrir($"codigo/{Id}");

            cut.Find("input").Change("12345678z");
            cut.Find("form").Submit();

            // The DNI was typed with a lowercase z. It goes into the login address uppercased,
            // while the request below still carries it as typed.
            cut.WaitForAssertion(() => Assert.Equal($"login/{Id}/12345678Z", Visitadas.First()));
            Assert.Contains($"{Acceso} \"12345678z\"", Servidor.Peticiones);
        }

        [Fact]
        public void Codigo_MuestraLaNegativaDelServidor()
        {
            Servidor.Respuestas[Acceso] = new { concedido = false, descripcion = "El DNI no corresponde a este proceso" };
            var cut = Abrir($"codigo/{Id}");

            cut.Find("input").Change("12345678Z");
            cut.Find("form").Submit();

            cut.WaitForAssertion(() => Assert.Equal("El DNI no corresponde a este proceso", cut.Find(".alert-danger").TextContent));
            Assert.Single(Visitadas);
        }

        [Fact]
        public void Login_GuardaElTokenYVaAlProceso()
        {
            Servidor.Respuestas[Authenticate] = new { concedido = true, jwtToken = "a.b.c" };
            var cut = Abrir($"login/{Id}/12345678Z");

            // The code is the page's second input. The DNI comes from the address.
            cut.FindAll("input")[1].Change("123456");
            cut.Find("form").Submit();

            cut.WaitForAssertion(() => Assert.Contains($"index/{Id}", Visitadas));
            // The body uses camelCase names, dni and codigo, with the DNI taken from the address.
            Assert.Contains($"{Authenticate} {{\"dni\":\"12345678Z\",\"codigo\":\"123456\"}}", Servidor.Peticiones);
            var guardado = JSInterop.VerifyInvoke("localStorage.setItem");
            // The token is stored JSON-serialized, hence the escaped quotes around a.b.c.
            Assert.Equal(new object[] { "token", "\"a.b.c\"" }, guardado.Arguments);
        }

        [Fact]
        public void Login_MuestraLaNegativaYNoGuardaNada()
        {
            Servidor.Respuestas[Authenticate] = new { concedido = false, descripcion = "El DNI o el código no son correctos" };
            var cut = Abrir($"login/{Id}/12345678Z");

            cut.FindAll("input")[1].Change("000000");
            cut.Find("form").Submit();

            cut.WaitForAssertion(() => Assert.Equal("El DNI o el código no son correctos", cut.Find(".alert-danger").TextContent));
            Assert.Empty(JSInterop.Invocations["localStorage.setItem"]);
            Assert.Single(Visitadas);
        }

        [Fact]
        public void Login_SinCodigoElFormularioNoLlamaAlServidor()
        {
            var cut = Abrir($"login/{Id}/12345678Z");

            // Submitting with the code empty must stop at validation: messages are shown and no
            // request is recorded.
            cut.Find("form").Submit();

            Assert.NotEmpty(cut.FindAll(".validation-message"));
            Assert.Empty(Servidor.Peticiones);
        }

        [Fact]
        public void Login_ElEnlacePideOtraVezElCodigo()
        {
            Servidor.Respuestas[Acceso] = new { concedido = true };
            var cut = Abrir($"login/{Id}/12345678Z");

            // The page's link sends the code request again, using the DNI from the address.
            cut.Find("a").Click();

            cut.WaitForAssertion(() => Assert.Contains($"{Acceso} \"12345678Z\"", Servidor.Peticiones));
        }

        [Theory]
        [InlineData("index/3f2504e0-4f89-41d3-9a0c-0305e82c3301", "http://localhost/index/3f2504e0-4f89-41d3-9a0c-0305e82c3301")]
        [InlineData("//otro.example/robo", "index/3f2504e0-4f89-41d3-9a0c-0305e82c3301")]
        public void Login_ReturnUrlSoloSiEsDelPortal(string returnUrl, string destino)
        {
            Servidor.Respuestas[Authenticate] = new { concedido = true, jwtToken = "a.b.c" };
            var cut = Abrir($"login/{Id}/12345678Z?returnUrl={Uri.EscapeDataString(returnUrl)}");

            cut.FindAll("input")[1].Change("123456");
            cut.Find("form").Submit();

            cut.WaitForAssertion(() => Assert.Contains(destino, Visitadas));
        }

        [Fact]
        public void Logout_QuitaElTokenYVuelveAlProceso()
        {
            // Logout then returns to the process named in this token.
            ConToken(Id);

            Abrir("logout");

            Esperar(() => Visitadas.Contains($"index/{Id}"));
            Assert.Equal(new object[] { "token" }, JSInterop.VerifyInvoke("localStorage.removeItem").Arguments);
        }

        [Fact]
        public async System.Threading.Tasks.Task HttpService_Un401LlevaAlLogout()
        {
            // A status code in place of a body makes the scripted server answer with that status.
            Servidor.Respuestas[Acceso] = HttpStatusCode.Unauthorized;

            var respuesta = await Services.GetRequiredService<ICodeService>().SendCodeAsync(Id.ToString(), "12345678Z");

            // HttpService returns default on a 401, so the reference-typed answer is null, and the
            // only navigation recorded is to logout.
            Assert.Null(respuesta);
            Assert.Equal("logout", Visitadas.First());
        }

        [Theory]
        [InlineData("12345678Z", true)]
        [InlineData("12345678z", true)]
        [InlineData("X1234567L", true)]
        [InlineData("12345678A", false)]
        [InlineData("X1234567A", false)]
        [InlineData("1234", false)]
        public void Nif_CompruebaLaLetraDeDniYNie(string nif, bool correcto)
        {
            // These rows follow the mod-23 letter rule. 12345678 % 23 = 14, which gives Z. For the
            // NIE, X counts as 0 and 1234567 % 23 = 19, which gives L.
            Assert.Equal(correcto, new DNIValidator().IsValid(nif));
        }

        [Fact]
        public void Token_CaducadoOSinExpNoVale()
        {
            // A token expiring a minute ahead passes and one a minute behind fails. The fixed
            // third string must be rejected as well.
            Assert.True(TokenHelper.ValidateTokenExpiration(Jwt(Id, DateTimeOffset.Now.AddMinutes(1))));
            Assert.False(TokenHelper.ValidateTokenExpiration(Jwt(Id, DateTimeOffset.Now.AddMinutes(-1))));
            Assert.False(TokenHelper.ValidateTokenExpiration("e30.e30.firma"));
        }

        [Fact]
        public void ValidaPeticion_SoloParaElProcesoDelToken()
        {
            var usuario = new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("id", Id.ToString()) }, "jwt")));

            // The comparison ignores case, so an uppercased id still matches the lowercase claim.
            Assert.True(AuthenticationStateHelper.ValidaPeticion(usuario, Id.ToString().ToUpper()));
            Assert.False(AuthenticationStateHelper.ValidaPeticion(usuario, Guid.NewGuid().ToString()));
            // An identity built without an authentication type is not authenticated, so any id
            // fails.
            Assert.False(AuthenticationStateHelper.ValidaPeticion(new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity())), Id.ToString()));
        }
    }
}
