/*
 * Login page reached with a process id and a DNI in the route. On start it sends an already
 * signed-in user straight to that id's index. Otherwise the user asks for a code through
 * SolicitarCodigo, which calls CodeService, and then submits the DNI and code through
 * ValidamosUsuario, which calls AuthenticationService. A granted login navigates to a returnUrl
 * that must lie under the app's base URI, or else to the index. Failures go to the cascading Error
 * component, and the loading and pidiendoCodigo flags are raised while each request is in flight.
 */
using System;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;

using Application.DTO;

using Client.Helpers;

using Client.Shared;
using Client.Services;
using Microsoft.AspNetCore.Components.Forms;
using System.ComponentModel.DataAnnotations;
using Client.Validators;

namespace Client.Pages.Auth
{
    [Route("/login/{id:guid}/{DniParametro}")]
    public partial class Login : ComponentBase
    {
        // Injects

        [Inject]
        private IAuthenticationService AuthenticationService { get; set; }

        [Inject]
        private ICodeService CodeService { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        // parámetros

        [Parameter]
        public string DniParametro { get; set; }
        [Parameter]
        public Guid Id { get; set; }

        [CascadingParameter]
        private Task<AuthenticationState> authenticationState { get; set; }

        // Page data
        private bool loading;
        private string error;
        private bool pidiendoCodigo;

        
        [CascadingParameter]
        public Error Error { get; set; }
        
        
        // Model

        private ModelLogin model = new();

        // Inherited Methods
        protected override async Task OnInitializedAsync()
        {
            try
            {
                // El usuario estuvo logado antes, lo mandamos a la portada de su identidad
                if (AuthenticationStateHelper.ValidaPeticion(await authenticationState, Id.ToString()))
                {
                    model.Dni = DniParametro;
                    NavigationManager.NavigateTo($"index/{Id}", false);
                }


            }
            catch (Exception ex)
            {
                // Error is a cascading parameter, so this needs an Error component above the page.
                Error.ProcessError(ex);
            }


        }

        protected override void OnParametersSet()
        {
            // Runs on every parameter change, so the form's DNI always follows the route value,
            // replacing anything typed earlier.
            model.Dni = DniParametro;
        }

        // Process
        private async Task SolicitarCodigo()
        {
            try
            {
                pidiendoCodigo = true;
                // Sends the route DNI rather than model.Dni; the returned AccesoResponse is not
                // used.
                await CodeService.SendCodeAsync(Id.ToString(), DniParametro);

            }
            catch (Exception ex)
            {
                Error.ProcessError(ex);
            }
            finally
            {
                // Runs on success and on failure, so the request flag never stays set after an
                // exception.
                pidiendoCodigo = false;

            }


        }
        /// <summary>
        /// As async void, the caller gets no task to wait for, so the render after completion comes
        /// from the explicit StateHasChanged in finally.
        /// </summary>
        private async void ValidamosUsuario()
        {
            loading = true;
            try
            {
                // Sends the form's DNI and code under this page's id.
                AuthenticateResponseDTO response = await AuthenticationService.LoginAsync(new AuthenticateRequestDTO { Codigo = model.Codigo, Dni = model.Dni }, Id.ToString());
                if (response.Concedido)
                {
                    var returnUrl = UrlLocal(NavigationManager.QueryString("returnUrl"), $"index/{Id}");
                    NavigationManager.NavigateTo(returnUrl, false);
                }
                else
                    error = response.Descripcion;

            }
            catch (Exception ex)
            {
                Error.ProcessError(ex);

            }
            finally
            {
                loading = false;
                StateHasChanged();
            }
        }

        private string UrlLocal(string url, string porDefecto)
        {
            if (string.IsNullOrEmpty(url))
                return porDefecto;
            if (Uri.TryCreate(new Uri(NavigationManager.BaseUri), url, out var destino)
                && destino.AbsoluteUri.StartsWith(NavigationManager.BaseUri, StringComparison.OrdinalIgnoreCase))
                return destino.AbsoluteUri;
            return porDefecto;
        }

        /// <summary>
        /// Form model; Dni must pass the NIF check in DNIValidator and Codigo must not be empty.
        /// </summary>
        private class ModelLogin
        {
            [DNIValidator(ErrorMessage = "{0} no válido")]
            public string Dni { get; set; }
            [Required]
            public string Codigo { get; set; }
        }
    }
}
