/*
 * Starts the Blazor WebAssembly client. It mounts App into the element with id app, registers the
 * services through ConfigureServices, and then runs the host until the page closes.
 * ConfigureServices needs only a service collection and a configuration, not the builder.
 */
using System;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Client.Auth;
using Client.Services;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Client
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            var builder = WebAssemblyHostBuilder.CreateDefault(args);
            builder.RootComponents.Add<App>("#app");

            ConfigureServices(builder.Services, builder.Configuration);

            await builder.Build().RunAsync();
        }

        /// <summary>
        /// The program's wiring: the three named HttpClients from appsettings.json, local storage,
        /// authorization and every service against its interface.
        /// </summary>
        public static void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            foreach (var cliente in new[] { "ClientIDI", "ClientFirma", "ClientCuestionario" })
            {
                // The configure action runs when a client of that name is created, not at startup.
                // So if the key is missing from configuration, new Uri gets null and throws at
                // that first creation.
                services.AddHttpClient(cliente, c => c.BaseAddress = new Uri(configuration[cliente]));
            }

            services.AddBlazoredLocalStorage();
            services.AddAuthorizationCore();
            // In WebAssembly a scoped service lives as long as the app. Every component therefore
            // shares this one provider and its Notify.
            services.AddScoped<AuthenticationStateProvider, CustomAuthenticationProvider>();

            // HttpService is shared by the services below. ProcessService, for example, passes it
            // the ClientIDI client on every call.
            services.AddScoped<IHttpService, HttpService>();
            services.AddScoped<IAuthenticationService, AuthenticationService>();
            services.AddScoped<ICodeService, CodeService>();
            services.AddScoped<IDocumentService, DocumentService>();
            services.AddScoped<IFirmaService, FirmaService>();
            services.AddScoped<IProcessService, ProcessService>();
            services.AddScoped<ICuestionarioService, CuestionarioService>();
        }
    }
}
