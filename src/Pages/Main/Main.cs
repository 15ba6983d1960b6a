/*
 * Renders the page for one process, identified by the Guid in the route, with one row per action
 * of that process. Each action is one of four types: download, sign, fill in, or fill in and sign.
 * Each row's button colour, label and click behaviour depend on the states recorded for that
 * action. On initialization the authentication state is checked against the id. If it passes, the
 * process and its actions load in the background while the process is posted as presented.
 * Otherwise the user is logged out, when authenticated, and sent to the code page. Loading the
 * actions fills two dictionaries keyed by action id: download counters and per-button loading
 * flags, which rendering and click handling both index. A click either navigates to a
 * questionnaire or signature container page, or fetches a PDF, saves it through a lazily imported
 * JS module and posts a downloaded state.
 */
#nullable enable
using Application.DTO;
using Client.Helpers;
using Client.Services;
using JalriVia.Domain.Core;
using JalriVia.PlataformaIDI.Domain.Constants;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Client.Pages.Main
{
    [Authorize]
    [Route("/main/{id:guid}")]
    [Route("/index/{id:guid}")]
    public class Main : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Used as a placeholder while data loads and inside a button while that button's action is
        /// running.
        /// </summary>
        private const string Spinner = "<span class=\"spinner-border spinner-border-sm mr-1\"></span>";

        /// <summary>
        /// Pending actions get this red style and completed ones get the green style below;
        /// BuildRenderTree picks one per action from its states.
        /// </summary>
        private const string EstiloPendiente = "background:#e33d21; border:none";

        private const string EstiloCompletado = "background:green; border:none";

        private const string EstiloFila = "border:2px solid #0097cb; padding:30px; border-radius:10px";

        [CascadingParameter]
        private Task<AuthenticationState>? authenticationState { get; set; }

        [CascadingParameter]
        public Shared.Error? Error { get; set; }

        [Parameter]
        public Guid Id { get; set; }

        [Inject]
        private Services.IAuthenticationService? AuthenticationService { get; set; }

        [Inject]
        private NavigationManager? NavigationManager { get; set; }

        [Inject]
        private IDocumentService? DocumentService { get; set; }

        [Inject]
        private IFirmaService? FirmaService { get; set; }

        [Inject]
        private IProcessService? ProcessService { get; set; }

        [Inject]
        private IJSRuntime JS { get; set; }

        /// <summary>
        /// Null until the first click that downloads a file, then reused for every later download.
        /// DisposeAsync releases it.
        /// </summary>
        IJSObjectReference module;

        /// <summary>
        /// Keyed by action id and filled in CargarAcciones with how many downloaded states each
        /// action has, plus the title and date of its last state. IsAccionFinalizada and
        /// FechaEstadoAccion index it directly, so an action must be present here before either is
        /// called for it.
        /// </summary>
        private Dictionary<int, ModeloAccionEstado> EjecucionesEstadoAccion = new Dictionary<int, ModeloAccionEstado>();

        /// <summary>
        /// Null until the request passes validation, then filled with one false entry per action in
        /// CargarAcciones. AgregarBotonAccion indexes it for every button, and OnclickAccion sets
        /// it to true for the duration of a click.
        /// </summary>
        private Dictionary<int, bool> loading;

        /// <summary>
        /// Null until CargarAcciones finishes, and a null value is what makes the action area show
        /// a spinner. Once set, it is ordered by Orden.
        /// </summary>
        public IEnumerable<AccionesDTO>? Acciones { get; set; }

        public ProcesosDTO? Proceso { get; set; }

        /// <summary>
        /// Joins the three name parts with single spaces. A null part becomes empty, so a Nombre
        /// "N" with Apellido1 "X" and a null Apellido2 gives "N X " with a trailing space.
        /// </summary>
        public string NombreCompleto
        {
            get
            {
                if (Proceso is not null)
                {
                    return Proceso.Nombre + " " + Proceso.Apellido1 + " " + Proceso.Apellido2;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Runs once per page instance. Nothing here is awaited for data, so the first render
        /// happens with Proceso and Acciones still null.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                // The helper receives both the authentication state and the route id as a string,
                // and decides whether this user may see this process.
                var authState = await authenticationState!;

                if (AuthenticationStateHelper.ValidaPeticion(authState, Id.ToString()))
                {
                    // Must exist before CargarAcciones runs, because that method adds one entry
                    // per action to it.
                    this.loading = new Dictionary<int, bool>();

                    // Both loaders are started without being awaited. Each one calls
                    // StateHasChanged on its own when its data arrives, so the page re-renders
                    // twice, in whichever order the responses come back.
                    Task.Run(() =>
                    {
                        CargarProceso();
                        CargarAcciones();
                    });

                    // Marks the process as presented on the server at the same time as the loaders
                    // run. Its completion does not wait for the data to load.
                    await ProcessService!.PostEstadoProceso(Id.ToString(), MaestraEstadosProcesos.Presentado);
                }
                else
                {
                    // Only an authenticated user is logged out. An anonymous request goes straight
                    // to the code page for this id.
                    if (authState.User.Identity!.IsAuthenticated)
                    {
                        await AuthenticationService!.Logout();
                    }

                    NavigationManager!.NavigateTo($"codigo/{Id}", false);
                }
            }
            catch(Exception ex)
            {
                // Any failure during validation, logout, navigation or the state post is handed to
                // the cascading Error component.
                Error!.ProcessError(ex);
            }
        }

        /// <summary>
        /// The render tree is written by hand. Each literal sequence number marks one source
        /// position, so the diffing can match frames between renders, and each branch uses its own
        /// numbers. The helper methods open a region under the sequence they receive, so their
        /// internal numbering starting at 0 does not clash with these numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container h-100");
            builder.AddMarkupContent(2, "<div class=\"row mb-3 align-items-center h-100\"><div class=\"col-3 themed-grid-col\"><img class=\"img-fluid\" src=\"https://www.portal.example/img/imagotipo_color.jpg\"></div><div class=\"col-9 themed-grid-col\" style=\"text-align:right; color:#0097cb; text-transform:uppercase;\"><strong>Portal de documentación y firma digital</strong></div></div>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row mb-3 principal");
            builder.AddAttribute(5, "style", "background:#0097cb; color:#ffffff; padding:10px; background-image: url(https://www.portal.example/img/fondo_menu_azul.svg); background-repeat: no-repeat; background-size: cover; background-position: 75% top;");

            // The banner text is added only once both the process and the actions have loaded.
            // Before that the banner row is left empty.
            if (Proceso != null && Acciones != null)
            {
                if (ProcesoFinalizado())
                {
                    builder.AddMarkupContent(6, "<div class=\"col-md-6 themed-grid-col\"><strong>Proceso completado</strong></div>");
                }
                else
                {
                    builder.AddMarkupContent(7, "<div class=\"col-md-6 themed-grid-col\"><strong>Inicio proceso</strong></div>");
                }
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "container");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "row mb-3 caja");
            builder.AddAttribute(12, "style", "background: #dce8ea; padding: 100px; ");
            builder.AddMarkupContent(13, "<div class=\"col-md-3 themed-grid-col\" style=\"text-align:center; margin-bottom:40px\"><img class=\"img-fluid\" width=\"100\" src=\"https://www.portal.example/img/icono_firma.png\"></div>");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "col-md-9 themed-grid-col");

            // A spinner shows while the process is missing. If the process is loaded but the
            // actions are not, this column stays empty, and the action area below shows its own
            // spinner.
            if (Proceso != null)
            {
                if (Acciones != null)
                {
                    if (ProcesoFinalizado())
                    {
                        builder.OpenElement(16, "div");
                        builder.AddMarkupContent(17, "Enhorabuena, ");
                        builder.AddContent(18, NombreCompleto);
                        builder.AddMarkupContent(19, ".<br><br>Te confirmamos que tu proceso se ha realizado correctamente.<br>En unos minutos recibirás un correo electrónico con una copia de tus documentos. <br>También puedes descargártelo aquí mismo hasta el ");
                        // The "U" format prints the universal full date and time, so the expiry
                        // shown is converted to UTC rather than local time.
                        builder.AddContent(20, Proceso.FechaCaducidad.ToString("U"));
                        builder.AddMarkupContent(21, ".");
                        builder.CloseElement();
                        builder.AddMarkupContent(22, "<br>");
                    }
                    else
                    {
                        builder.OpenElement(23, "div");
                        builder.OpenElement(24, "p");
                        builder.AddMarkupContent(25, "Bienvenido/a, ");
                        builder.AddContent(26, NombreCompleto);
                        builder.AddMarkupContent(27, ".<br><br>Para poder terminar tu proceso debes:<br>");
                        builder.CloseElement();
                        builder.OpenElement(28, "ul");

                        // Only mandatory actions that are not yet finished are listed, so optional
                        // actions and completed ones never appear in this to-do list.
                        foreach (var item in Acciones)
                        {
                            if (!item.EsOpcional && !IsAccionFinalizada(item))
                            {
                                builder.OpenElement(29, "li");
                                builder.OpenElement(30, "p");
                                builder.AddContent(31, item.Titulo);
                                builder.AddContent(32, "  ");
                                // Same name as the row's, so an action with no document yet
                                // shows only its title.
                                builder.AddContent(33, NombreDocumento(item));
                                builder.CloseElement();
                                builder.CloseElement();
                            }
                        }

                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
            }
            else
            {
                builder.AddMarkupContent(34, Spinner);
            }

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "container");

            if (Acciones != null)
            {
                foreach (var accion in Acciones)
                {
                    // The action type is mapped to its master entry and dispatched by name. A type
                    // whose name matches none of the four cases renders no row.
                    switch (MaestraAcciones.From(accion.TipoAccion).Name)
                    {
                        case nameof(MaestraAcciones.Descargar):

                            builder.OpenElement(37, "div");
                            builder.AddAttribute(38, "class", "row mb-3 caja");
                            builder.AddAttribute(39, "style", EstiloFila);
                            AgregarColumnaNombre(builder, 40, accion);
                            builder.OpenElement(41, "div");
                            builder.AddAttribute(42, "class", "col-md-6 themed-grid-col");

                            // Red only while the server's last state is pending and no download
                            // has happened on this client in this session. UltimoEstadoCliente is
                            // set by OnclickAccion after a download, so the button turns green
                            // without reloading the states.
                            if (accion.EstadosAccion.Last().Maestra_EstadosAccionesId == MaestraEstadosAcciones.Pendiente.Id && accion.UltimoEstadoCliente != MaestraEstadosAcciones.Descargado.Id)
                            {
                                AgregarBotonAccion(builder, 43, accion, EstiloPendiente, "Descargar");
                            }
                            else
                            {
                                AgregarBotonAccion(builder, 44, accion, EstiloCompletado, "Descargar");
                            }

                            builder.CloseElement();
                            builder.CloseElement();

                            break;

                        case nameof(MaestraAcciones.Firmar):

                            // A pending last state gives a red Firmar button. Otherwise the row is
                            // red Firmar until a signed state exists, and then a green Descargar.
                            if (accion.EstadosAccion.Last().Maestra_EstadosAccionesId == MaestraEstadosAcciones.Pendiente.Id)
                            {
                                builder.OpenElement(45, "div");
                                builder.AddAttribute(46, "class", "row mb-3");
                                builder.AddAttribute(47, "style", EstiloFila);
                                AgregarColumnaNombre(builder, 48, accion);
                                AgregarColumnaBoton(builder, 49, accion, EstiloPendiente, "Firmar");
                                builder.CloseElement();
                            }
                            else
                            {
                                builder.OpenElement(50, "div");
                                builder.AddAttribute(51, "class", "row mb-3");
                                builder.AddAttribute(52, "style", EstiloFila);
                                AgregarColumnaNombre(builder, 53, accion);

                                if (!IsAccionFinalizada(accion))
                                {
                                    AgregarColumnaBoton(builder, 54, accion, EstiloPendiente, "Firmar");
                                }
                                else
                                {
                                    AgregarColumnaBoton(builder, 55, accion, EstiloCompletado, "Descargar");
                                }

                                builder.CloseElement();
                            }

                            break;

                        case nameof(MaestraAcciones.Cumplimentar):

                            builder.OpenElement(56, "div");
                            builder.AddAttribute(57, "class", "row mb-3");
                            builder.AddAttribute(58, "style", EstiloFila);
                            AgregarColumnaNombre(builder, 59, accion);

                            // For example, states [Pendiente, Cumplimentado] skip the first
                            // branch; IsAccionFinalizada then finds Cumplimentado, so the row
                            // shows a green Descargar.
                            if (accion.EstadosAccion.Last().Maestra_EstadosAccionesId == MaestraEstadosAcciones.Pendiente.Id)
                            {
                                AgregarColumnaBoton(builder, 60, accion, EstiloPendiente, "Cumplimentar");
                            }
                            else if (!IsAccionFinalizada(accion))
                            {
                                AgregarColumnaBoton(builder, 61, accion, EstiloPendiente, "Cumplimentar");
                            }
                            else
                            {
                                AgregarColumnaBoton(builder, 62, accion, EstiloCompletado, "Descargar");
                            }

                            builder.CloseElement();

                            break;

                        case nameof(MaestraAcciones.CumplimentarYFirmar):

                            builder.OpenElement(63, "div");
                            builder.AddAttribute(64, "class", "row mb-3");
                            builder.AddAttribute(65, "style", EstiloFila);
                            AgregarColumnaNombre(builder, 66, accion);

                            // For example, states [Pendiente] give red Cumplimentar, [Pendiente,
                            // Cumplimentado] give red Firmar, and [Pendiente, Cumplimentado,
                            // Firmado] give green Descargar.
                            if (!accion.EstadosAccion.Any(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Cumplimentado.Id))
                            {
                                AgregarColumnaBoton(builder, 67, accion, EstiloPendiente, "Cumplimentar");
                            }
                            else if (accion.EstadosAccion.Any(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Cumplimentado.Id)
                                && !accion.EstadosAccion.Any(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Firmado.Id))
                            {
                                AgregarColumnaBoton(builder, 68, accion, EstiloPendiente, "Firmar");
                            }
                            else if (!IsAccionFinalizada(accion))
                            {
                                AgregarColumnaBoton(builder, 69, accion, EstiloPendiente, "Firmar");
                            }
                            else
                            {
                                AgregarColumnaBoton(builder, 70, accion, EstiloCompletado, "Descargar");
                            }

                            builder.CloseElement();

                            break;
                    }
                }
            }
            else
            {
                builder.AddMarkupContent(71, Spinner);
            }

            builder.CloseElement();

            // The expiry reminder appears only when both the process and the actions are loaded
            // and the process is not finished.
            if (Proceso != null && Acciones != null && !ProcesoFinalizado())
            {
                builder.OpenElement(72, "div");
                builder.OpenElement(73, "p");
                builder.AddAttribute(74, "style", "margin-top:40px;");
                builder.AddMarkupContent(75, "Para el proceso de firma serás redirigido a <em><strong>Signaturit</strong></em>, un entorno con seguridad jurídica Online. <br>Recuerda que tienes hasta el ");
                builder.AddContent(76, Proceso!.FechaCaducidad.ToString("U"));
                builder.AddContent(77, " para realizar el proceso.");
                builder.CloseElement();
                builder.CloseElement();
            }

            // These three close the column, row and container opened at the start of the second
            // block, in reverse order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Produces a half-width column with the action's document name. It sits inside its own
        /// region, so the numbers 0 to 2 used here are local to that region.
        /// </summary>
        private void AgregarColumnaNombre(RenderTreeBuilder builder, int sequence, AccionesDTO accion)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-md-6 themed-grid-col");
            builder.AddContent(2, NombreDocumento(accion));
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wraps the button in a half-width column. Nested regions keep each level's sequence
        /// numbering separate.
        /// </summary>
        private void AgregarColumnaBoton(RenderTreeBuilder builder, int sequence, AccionesDTO accion, string estilo, string texto)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-md-6 themed-grid-col");
            AgregarBotonAccion(builder, 2, accion, estilo, texto);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The click callback captures this action, so each button runs OnclickAccion for its own
        /// row. The spinner appears before the label whenever that action's loading flag is true.
        /// There must be an entry in loading for the action id, or the lookup throws.
        /// </summary>
        private void AgregarBotonAccion(RenderTreeBuilder builder, int sequence, AccionesDTO accion, string estilo, string texto)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "btn btn-primary");
            builder.AddAttribute(2, "type", "submit");
            builder.AddAttribute(3, "style", estilo);
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnclickAccion(accion)));

            if (loading[accion.Id])
            {
                builder.AddMarkupContent(5, Spinner);
            }

            builder.AddContent(6, texto);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds a status text for one action. Download actions read the cached title and date.
        /// Sign and fill-in actions read the FechaInicio of the first matching state, formatted
        /// with "G", for example "Firmado : " followed by that date. Any other type returns an
        /// empty string.
        /// </summary>
        private string FechaEstadoAccion(AccionesDTO accion)
        {
            string result = string.Empty;

            switch (MaestraAcciones.From(accion.TipoAccion).Name)
            {
                case nameof(MaestraAcciones.Descargar):

                    if (accion.EstadosAccion.Any(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Descargado.Id))
                    {
                        result = EjecucionesEstadoAccion[accion.Id].TituloEstado + " : " + EjecucionesEstadoAccion[accion.Id].FechaUltimoEstado.ToString("G");
                    }

                    break;

                case nameof(MaestraAcciones.Firmar):

                    if (accion.EstadosAccion.Any(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Firmado.Id))
                    {
                        result = "Firmado : " + accion.EstadosAccion.Where(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Firmado.Id).First().FechaInicio.ToString("G");
                    }
                    else
                    {
                        result = "No firmado";
                    }

                    break;

                case nameof(MaestraAcciones.Cumplimentar):

                    if (accion.EstadosAccion.Any(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Cumplimentado.Id))
                    {
                        result = "Cumplimentado : " + accion.EstadosAccion.Where(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Cumplimentado.Id).First().FechaInicio.ToString("G");
                    }
                    else
                    {
                        result = "No cumplimentado";
                    }

                    break;
            }

            return result;
        }

        /// <summary>
        /// Declared async void and started from Task.Run, so its exceptions do not reach the
        /// caller. They are caught here and sent to the Error component instead.
        /// </summary>
        private async void CargarAcciones()
        {
            try
            {
               this.Acciones = await ProcessService!.GetAccionesByProcessId(Id.ToString());
               // OrderBy is lazy, so the ordering is applied again each time Acciones is
               // enumerated.
               this.Acciones = this.Acciones.OrderBy(x => x.Orden);

                Acciones.ToList().ForEach(x =>
                {
                    var data = x.EstadosAccion.Where(z => z.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Descargado.Id);

                    // VecesEstado counts the downloaded states. When there is at least one, the
                    // title and date are taken from the last state overall, not necessarily from a
                    // downloaded one. For example, states [Pendiente, Descargado, Descargado] give
                    // VecesEstado 2. With none, the date falls back to DateTime.Now and the title
                    // to empty. Dictionary.Add throws on a repeated action id, which lands in the
                    // catch below.
                    this.EjecucionesEstadoAccion.Add(x.Id, new ModeloAccionEstado { VecesEstado = data.Count(), FechaUltimoEstado = data.Count() > 0 ? x.EstadosAccion.Last().FechaInicio : DateTime.Now, TituloEstado = data.Count() > 0 ? x.EstadosAccion.Last().Titulo : string.Empty });
                    loading.Add(x.Id, false);
                });

                // Triggers the render that replaces the spinners with the action rows.
                StateHasChanged();
                
            }
            catch (Exception ex)
            {
                Error!.ProcessError(ex);
            }
            
        }

        /// <summary>
        /// Like CargarAcciones, it handles its own errors and its own re-render, because nothing
        /// awaits it.
        /// </summary>
        private async void CargarProceso()
        {
            try
            {
                this.Proceso = await ProcessService!.GetProceso(Id.ToString());

                StateHasChanged();
            }
            catch (Exception ex)
            {
                Error!.ProcessError(ex);
            }

        }

        /// <summary>
        /// Invoked through an EventCallback, so Blazor re-renders the page after the returned task
        /// completes. That re-render is what removes the spinner once the flag is reset below.
        /// </summary>
        private async Task OnclickAccion(AccionesDTO accion)
        {

            try
            {

                // Shows the spinner on this button until the switch ends or an exception reaches
                // the catch.
                this.loading[accion.Id] = true;

                switch (MaestraAcciones.From(accion.TipoAccion).Name)
                {

                    case nameof(MaestraAcciones.Descargar):
                        // The JS module is imported on the first download and kept in the field
                        // until the page is disposed.
                        // saveAsFile receives a random GUID file name, so saved files never carry
                        // the document's own name.
                        module ??= await JS.InvokeAsync<IJSObjectReference>("import", "./js/OpenFile.js");

                        // Downloads the action's most recent document, which is the last item in
                        // DocumentosAccion.
                        var docD = await DocumentService!.GetDocumento(accion.DocumentosAccion.Last().DocumentoId);

                        await module.InvokeVoidAsync("saveAsFile", $"{Guid.NewGuid()}.pdf", docD.Fichero);

                        // The counters change only when the server accepts the downloaded state.
                        // UltimoEstadoCliente is set whether or not the post succeeded.
                        if (await ProcessService!.PostEstadoAccion(Id.ToString(), accion.Id, MaestraEstadosAcciones.Descargado))
                        {
                            EjecucionesEstadoAccion[accion.Id].VecesEstado++;
                            EjecucionesEstadoAccion[accion.Id].TituloEstado = accion.EstadosAccion.Last().Titulo;
                            EjecucionesEstadoAccion[accion.Id].FechaUltimoEstado = DateTime.Now;
                        }

                        accion.UltimoEstadoCliente = MaestraEstadosAcciones.Descargado.Id;
                        StateHasChanged();

                        break;

                    case nameof(MaestraAcciones.Firmar):

                        // An action that is not yet signed goes to the signature container page. A
                        // signed one downloads the signed PDF, fetched by NegocioId from the
                        // signing service rather than from the document service.
                        if (!accion.EstadosAccion.Any(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Firmado.Id))
                        {
                            NavigationManager!.NavigateTo($"Contenedor/Firma/{Id}/{accion.Id}", false);
                        }
                        else if (accion.EstadosAccion.Any(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Firmado.Id))
                        {
                            module ??= await JS.InvokeAsync<IJSObjectReference>("import", "./js/OpenFile.js");

                            var doc = await FirmaService!.GetDocumentoFirmaAsync(accion.NegocioId);
                            await module.InvokeVoidAsync("saveAsFile", $"{Guid.NewGuid()}.pdf", doc);

                            if (await ProcessService!.PostEstadoAccion(Id.ToString(), accion.Id, MaestraEstadosAcciones.Descargado))
                            {
                                EjecucionesEstadoAccion[accion.Id].VecesEstado++;
                                EjecucionesEstadoAccion[accion.Id].TituloEstado = accion.EstadosAccion.Last().Titulo;
                                EjecucionesEstadoAccion[accion.Id].FechaUltimoEstado = DateTime.Now;
                            }

                            accion.UltimoEstadoCliente = MaestraEstadosAcciones.Descargado.Id;
                            StateHasChanged();
                        }

                        break;

                    case nameof(MaestraAcciones.Cumplimentar):

                        // An action that is not yet filled in goes to the questionnaire page. A
                        // filled-in one downloads its last document. This branch does not set
                        // UltimoEstadoCliente, and it re-renders only when the state post
                        // succeeds.
                        if (!accion.EstadosAccion.Any(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Cumplimentado.Id))
                        {
                            NavigationManager!.NavigateTo($"Contenedor/Cuestionario/{Id}/{accion.Id}", false);
                        }
                        else if (accion.EstadosAccion.Any(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Cumplimentado.Id))
                        {
                            module ??= await JS.InvokeAsync<IJSObjectReference>("import", "./js/OpenFile.js");

                            var doc = await DocumentService!.GetDocumento(accion.DocumentosAccion.Last().DocumentoId);

                            await module.InvokeVoidAsync("saveAsFile", $"{Guid.NewGuid()}.pdf", doc.Fichero);

                            if (await ProcessService!.PostEstadoAccion(Id.ToString(), accion.Id, MaestraEstadosAcciones.Descargado))
                            {
                                EjecucionesEstadoAccion[accion.Id].VecesEstado++;
                                EjecucionesEstadoAccion[accion.Id].TituloEstado = accion.EstadosAccion.Last().Titulo;
                                EjecucionesEstadoAccion[accion.Id].FechaUltimoEstado = DateTime.Now;
                                StateHasChanged();
                            }
                        }

                        break;

                    case nameof(MaestraAcciones.CumplimentarYFirmar):

                        // The steps run in this order: questionnaire; then document generation and
                        // signature; then signature alone; then download. Each break inside leaves
                        // the whole switch, so at most one of these steps runs per click.
                        if (!accion.EstadosAccion.Any(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Cumplimentado.Id))
                        {
                            NavigationManager!.NavigateTo($"Contenedor/Cuestionario/{Id}/{accion.Id}", false);
                        }
                        else
                        {

                          if (accion.EstadosAccion.Any(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Cumplimentado.Id))
                          {
                               if (!accion.EstadosAccion.Any(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.DocumentoGenerado.Id))
                                {
                                        // When generation fails the click ends here without
                                        // navigating. When it succeeds the user goes to the
                                        // signature page, so the code below is reached only if a
                                        // generated-document state already exists.
                                        if (!await ProcessService!.PostAccionGenerarDocumentoAsync(Id.ToString(), accion.Id))
                                        {
                                            break;
                                        }

                                    NavigationManager!.NavigateTo($"Contenedor/Firma/{Id}/{accion.Id}", false);
                                    break;
                    }

                            }

                            if (accion.EstadosAccion.Any(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Cumplimentado.Id))
                            {
                                if (accion.EstadosAccion.Any(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.DocumentoGenerado.Id))
                                {
                                    if (!accion.EstadosAccion.Any(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Firmado.Id))
                                    {
                                        NavigationManager!.NavigateTo($"Contenedor/Firma/{Id}/{accion.Id}", false);
                                        break;
                                    }
                                }

                                // Reached when the action is filled in, has a generated document
                                // and is signed, so the signed PDF is downloaded.
                                module ??= await JS.InvokeAsync<IJSObjectReference>("import", "./js/OpenFile.js");
                                byte[] documentoFirma = await FirmaService!.GetDocumentoFirmaAsync(accion.NegocioId);
                                await module.InvokeVoidAsync("saveAsFile", $"{Guid.NewGuid()}.pdf", documentoFirma);

                                if (await ProcessService!.PostEstadoAccion(Id.ToString(), accion.Id, MaestraEstadosAcciones.Descargado))
                                {
                                    EjecucionesEstadoAccion[accion.Id].VecesEstado++;
                                    EjecucionesEstadoAccion[accion.Id].TituloEstado = accion.EstadosAccion.Last().Titulo;
                                    EjecucionesEstadoAccion[accion.Id].FechaUltimoEstado = DateTime.Now;
                                    StateHasChanged();
                                }
                            }
                        }

                        break;
                }

                // Reset on the normal path, including paths that ended early with a break.
                this.loading[accion.Id] = false;
            }
            catch (Exception ex)
            {
                // Also reset on failure, so the button does not keep spinning after an error.
                this.loading[accion.Id] = false;
                Error!.ProcessError(ex);
            }
        }

        /// <summary>
        /// Releases the JS module imported for downloads, if any, when the page is left.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            if (module != null)
            {
                await module.DisposeAsync();
            }
        }

        /// <summary>
        /// Returns the last document's file name without its extension, for example
        /// "contrato.v2.pdf" gives "contrato.v2". When the action has no documents it returns an
        /// empty string.
        /// </summary>
        private string NombreDocumento(AccionesDTO accion)
        {
            if (accion.DocumentosAccion.Count() > 0)
            {
                return Path.GetFileNameWithoutExtension(accion.DocumentosAccion.Last().Nombre);
            }

            return string.Empty;
        }

        /// <summary>
        /// True when every action is either optional or finished. An empty action list also gives
        /// true. Acciones must not be null here, which every caller checks first.
        /// </summary>
        private bool ProcesoFinalizado()
        {
            return Acciones.All(x => x.EsOpcional || (!x.EsOpcional && IsAccionFinalizada(x)));
        }

        /// <summary>
        /// A download action counts as finished when the server has a downloaded state, or when
        /// VecesEstado is above zero. The counter covers downloads made in this session.
        /// Fill-and-sign needs both a filled-in and a signed state, and an unknown type is never
        /// finished.
        /// </summary>
        private bool IsAccionFinalizada(AccionesDTO accion)
        {
            switch (MaestraAcciones.From(accion.TipoAccion).Name)
            {
                case nameof(MaestraAcciones.Descargar):

                    if (!accion.EstadosAccion.Any(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Descargado.Id))
                    {
                        return EjecucionesEstadoAccion[accion.Id].VecesEstado > 0;
                    }
                    else
                        return true;

                case nameof(MaestraAcciones.Firmar):

                    return accion.EstadosAccion.Any(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Firmado.Id);

                case nameof(MaestraAcciones.Cumplimentar):

                    return accion.EstadosAccion.Any(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Cumplimentado.Id);

                case nameof(MaestraAcciones.CumplimentarYFirmar):

                    if(accion.EstadosAccion.Any(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Cumplimentado.Id))
                    {
                        return accion.EstadosAccion.Any(x => x.Maestra_EstadosAccionesId == MaestraEstadosAcciones.Firmado.Id); 
                    }
                    else
                        return false;
                    

                    default: 
                        return false;  
            }
        }

        /// <summary>
        /// Per-action download tracking, kept in EjecucionesEstadoAccion and updated after each
        /// accepted download.
        /// </summary>
        protected class ModeloAccionEstado
        {
            public int VecesEstado { get; set; }
            public string TituloEstado { get; set; }
            public DateTime FechaUltimoEstado { get; set; }
        }
    }
}
