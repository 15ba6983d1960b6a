/*
 * Blazor page, reached with a request Guid and an optional DNI, that asks the user for their DNI
 * and requests a verification code for it. On initialization it prefills the DNI from the route
 * and, if the cascaded authentication state already validates this request id, navigates to the
 * index page instead. A valid submit calls the code service. A granted response navigates to
 * login, while a refusal or an exception sets an error message that is shown under the button. The
 * submit handler sets the loading flag and error string, and the hand-built render tree reads
 * them.
 */
using System;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Client.Services;
using Client.Helpers;
using Client.Shared;
using Microsoft.AspNetCore.Components.Authorization;
using System.Threading.Tasks;
using Client.Validators;
using Application.DTO;

namespace Client.Pages.Auth
{
    /// <summary>
    /// With this route DniParametro stays null, so the DNI field starts empty.
    /// </summary>
    [Route("/codigo/{id:guid}")]
    [Route("/codigo/{id:guid}/{dniParametro}")]
    public class Codigo : ComponentBase
    {
        #region Injected properties

        [Inject] private ICodeService CodeService { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }


        #endregion

        #region Component parameters

        /// <summary>
        /// Identificador único de la petición
        /// </summary>
        [Parameter] public Guid Id { get; set; }

        /// <summary>
        /// DNI
        /// </summary>
        [Parameter]
        public string DniParametro { get; set; }

        /// <summary>
        /// Awaited once in OnInitializedAsync to decide whether to skip this page.
        /// </summary>
        [CascadingParameter] private Task<AuthenticationState> authenticationState { get; set; }
        /// <summary>
        /// Receives every exception raised while sending the code, before the user-facing message
        /// is set.
        /// </summary>
        [CascadingParameter] public Error Error { get; set; }

        #endregion

        #region Private properties

        /// <summary>
        /// True while the send call is in flight so the button shows a spinner; the finally block
        /// always resets it.
        /// </summary>
        private bool loading;
        /// <summary>
        /// A non-empty value renders the alert. It is only replaced by the next attempt's result,
        /// and a null Descripcion hides the alert.
        /// </summary>
        private string error;
        /// <summary>
        /// A single instance kept for the component's lifetime, so the EditForm's context and
        /// validation state survive re-renders.
        /// </summary>
        private ModelCodigo model = new ModelCodigo();

        #endregion

        #region Rendering

        /// <summary>
        /// Construye la vista del componente
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            //Cabecera
            builder.AddMarkupContent(0, "<div class=\"container h-100\"><div class=\"row mb-3 align-items-center h-100\"><div class=\"col-3 themed-grid-col\"><img class=\"img-fluid\" src=\"https://www.portal-documental.example/wp-content/uploads/2021/05/imagotipo_color.jpg\"></div>\r\n        <div class=\"col-9 themed-grid-col\" style=\"text-align:right; color:#0097cb; text-transform:uppercase;\"><strong>Portal de documentación y firma digital</strong></div></div>\r\n\r\n    <div class=\"row mb-3\" style=\"background:#0097cb; color:#ffffff; padding:10px; background-image: url(https://www.portal-documental.example/wp-content/uploads/2016/11/fondo_menu_azul.svg); background-repeat: no-repeat; background-size: cover; background-position: 75% top;\"><div class=\"col-6 themed-grid-col\"><strong>Código de verificación</strong></div></div></div>\r\n\r\n\r\n");

            //Contenido
            builder.OpenElement(1, "div");
            // Sequence numbers 0–13 here and 14–38 in BuildFormContent are fixed literals, unique
            // per frame, so the renderer can match frames between renders; they must stay constant
            // rather than computed.
            builder.AddAttribute(2, "class", "container");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row mb-3");
            builder.AddAttribute(5, "style", "background: #dce8ea; padding: 100px; ");
            builder.AddMarkupContent(6, "<div class=\"col-md-3 themed-grid-col\" style=\"text-align:center\"><img class=\"img-fluid\" width=\"100\" src=\"https://www.portal-documental.example/wp-content/uploads/2016/11/icono_dni.png\"></div>\r\n        ");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "col-md-9 themed-grid-col");
            builder.AddMarkupContent(9, "<p>Vamos a enviarte un código de verificación al teléfono asociado a este DNI para confirmar tu identidad.</p>\r\n\r\n            ");

            //Formulario
            builder.OpenComponent<EditForm>(10);
            builder.AddAttribute(11, "Model", model);
            // Fires only after validation passes, so EnviarCodigoAsync never runs with a DNI
            // rejected by DNIValidator.
            builder.AddAttribute(12, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, EnviarCodigoAsync));
            // The EditContext argument is ignored; the method group becomes the RenderFragment, so
            // loading and error are read each time the form re-renders.
            builder.AddAttribute(13, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();

            // Closes, in reverse order, the col-md-9 column, the row and the content container.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Construye el contenido del formulario
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            // Must sit inside the EditForm to pick up its EditContext; it enforces the
            // DNIValidator attribute on ModelCodigo.Dni.
            builder.OpenComponent<DataAnnotationsValidator>(14);
            builder.CloseComponent();
            builder.AddMarkupContent(15, "\r\n                ");

            //Campo DNI
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "form-group");
            builder.AddAttribute(18, "style", "margin-bottom:15px");
            builder.AddMarkupContent(19, "<label for=\"exampleInputEmail1\"><strong>Introduce tu DNI:</strong></label>\r\n                    ");
            builder.OpenComponent<InputText>(20);
            builder.AddAttribute(21, "class", "form-control");
            // Uppercasing is visual only; the model keeps the DNI as typed, and only the login URL
            // uppercases it.
            builder.AddAttribute(22, "style", "text-transform: uppercase;max-width: 400px");
            builder.AddAttribute(23, "Value", model.Dni);
            // ValueChanged writes the typed text back into the model, and ValueExpression
            // identifies the same field so validation messages attach to it.
            builder.AddAttribute(24, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.Dni = value));
            builder.AddAttribute(25, "ValueExpression", (Expression<Func<string>>)(() => model.Dni));
            builder.CloseComponent();
            builder.AddMarkupContent(26, "\r\n                    ");
            builder.OpenComponent<ValidationMessage<string>>(27);
            builder.AddAttribute(28, "For", (Expression<Func<string>>)(() => model.Dni));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(29, "\r\n                ");

            //Botón de envío
            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "type", "submit");
            builder.AddAttribute(32, "class", "btn btn-primary");
            builder.AddAttribute(33, "style", "background:#e33d21; border:none");
            // The button stays enabled while loading; only the spinner is added.
            if (loading)
            {
                builder.AddMarkupContent(34, "<span class=\"spinner-border spinner-border-sm mr-1\"></span>");
            }
            builder.AddMarkupContent(35, "                    Enviar\r\n                ");
            builder.CloseElement();

            //Mensaje de error
            if (!string.IsNullOrEmpty(error))
            {
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "alert alert-danger mt-3 mb-0");
                builder.AddContent(38, error);
                builder.CloseElement();
            }
        }

        #endregion

        #region Lifecycle methods


        /// <summary>
        ///  Evento que se ejecuta al crear el componente
        /// </summary>
        /// <returns></returns>
        protected override async Task OnInitializedAsync()
        {
            // Copied before the authentication check so the field is prefilled when the page does
            // not redirect.
            model.Dni = DniParametro;

            //Si el usuario está autenticado redirigimos
            if (AuthenticationStateHelper.ValidaPeticion(await authenticationState, Id.ToString()))
            {
                // Navigates during initialization when the request is already validated, so the
                // user never fills in the form.
                NavigationManager.NavigateTo($"index/{Id}");
            }
        }

        #endregion

        #region Private methods

        private async Task EnviarCodigoAsync()
        {
            // Setting loading before the await lets the event-driven re-render at the first yield
            // show the spinner.
            try
            {
                //Animación
                loading = true;

                //Enviamos el código al servicio
                AccesoResponse response = await CodeService.SendCodeAsync(Id.ToString(), model.Dni);

                // Only Concedido decides success; on refusal Descripcion becomes the visible
                // message.
                if (response.Concedido)
                {
                    //Nos redirigimos al login
                    NavigationManager.NavigateTo($"login/{Id}/{model.Dni.ToUpper()}");
                }
                else
                {
                    //Mostramos el error
                    error = response.Descripcion;
                }
            }
            catch(Exception exp)
            {
                // The error component gets the exception, the user sees a fixed message, and the
                // exception text goes to the console.
                Error.ProcessError(exp);
                error = "No ha sido posible la comunicación con la mutualidad";
                Console.WriteLine(exp.Message);
            }
            finally
            {
                //Desactivo la animación
                loading = false;
                // Forces a final render so the spinner disappears and any new error message
                // appears after the awaited call.
                StateHasChanged();
            }
        }

        #endregion

        #region Private classes        

        /// <summary>
        /// Form model for the single DNI field; "{0}" in the error message is filled with the
        /// member's display name.
        /// </summary>
        class ModelCodigo
        {
            /// <summary>
            /// DNI
            /// </summary>
            [DNIValidator(ErrorMessage = "{0} no válido")]
            public string Dni { get; set; }
        }

        #endregion
    }
}
