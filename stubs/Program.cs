// Stand-in for the portal's server, the SMS sender, the signing service and the questionnaire
// service, keeping ../shared/API.md; not the real server. State lives in memory while it runs.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Stubs;

var builder = WebApplication.CreateBuilder(args);
var portal = builder.Configuration["Portal"] ?? "http://127.0.0.1:5000";
builder.Services.AddCors(o => o.AddDefaultPolicy(p => p.WithOrigins(portal).AllowAnyHeader().AllowAnyMethod()));
var app = builder.Build();
app.UseCors();

var web = new JsonSerializerOptions(JsonSerializerDefaults.Web);
var procesos = JsonSerializer.Deserialize<List<Proceso>>(File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "datos.json")), web);
var clave = RandomNumberGenerator.GetBytes(32);
var nombresEstado = new[] { "", "Pendiente", "Descargado", "Firmado", "Cumplimentado", "DocumentoGenerado" };

Proceso Buscar(Guid id) => procesos.FirstOrDefault(p => p.Id == id);
Accion BuscarAccion(Guid id, int accionId) => Buscar(id)?.Acciones.FirstOrDefault(a => a.Id == accionId);
bool Tiene(Accion a, int estado) => a.EstadosAccion.Any(e => e.Maestra_EstadosAccionesId == estado);
void AgregarEstado(Accion a, int estado) { lock (procesos) a.EstadosAccion.Add(new Estado(estado, nombresEstado[estado], DateTime.Now)); }
string B64Url(byte[] datos) => Convert.ToBase64String(datos).TrimEnd('=').Replace('+', '-').Replace('/', '_');

string Token(Guid id)
{
    var cuerpo = B64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "."
        + B64Url(JsonSerializer.SerializeToUtf8Bytes(new { id = id.ToString(), exp = DateTimeOffset.UtcNow.AddMinutes(30).ToUnixTimeSeconds() }));
    return cuerpo + "." + B64Url(HMACSHA256.HashData(clave, Encoding.UTF8.GetBytes(cuerpo)));
}

// The process id of a Bearer token signed here and not expired, else null.
Guid? IdDelToken(HttpRequest request)
{
    var partes = request.Headers.Authorization.ToString().Replace("Bearer ", "").Split('.');
    if (partes.Length != 3 || B64Url(HMACSHA256.HashData(clave, Encoding.UTF8.GetBytes(partes[0] + "." + partes[1]))) != partes[2])
        return null;
    var carga = JsonDocument.Parse(Convert.FromBase64String(partes[1].Replace('-', '+').Replace('_', '/').PadRight((partes[1].Length + 3) / 4 * 4, '='))).RootElement;
    if (carga.GetProperty("exp").GetInt64() < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
        return null;
    return Guid.Parse(carga.GetProperty("id").GetString());
}

app.MapPost("/api/v1/Proceso/{id:guid}/Acceso", (Guid id, [Microsoft.AspNetCore.Mvc.FromBody] string dni) =>
{
    var proceso = Buscar(id);
    if (proceso is null || !string.Equals(proceso.Dni, dni, StringComparison.OrdinalIgnoreCase))
        return new { concedido = false, descripcion = "El DNI no corresponde a este proceso" };
    proceso.Codigo = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
    Console.WriteLine($"SMS al {proceso.Telefono}: tu código de verificación es {proceso.Codigo}");
    return new { concedido = true, descripcion = "Código enviado" };
});

app.MapPost("/api/v1/proceso/{id:guid}/authenticate", (Guid id, Credenciales credenciales) =>
{
    var proceso = Buscar(id);
    if (proceso?.Codigo is null || !string.Equals(proceso.Dni, credenciales.Dni, StringComparison.OrdinalIgnoreCase) || proceso.Codigo != credenciales.Codigo?.Trim())
        return new { concedido = false, descripcion = "El DNI o el código no son correctos", jwtToken = (string)null };
    return new { concedido = true, descripcion = "Acceso concedido", jwtToken = Token(id) };
});

// The process whose token the request carries, checked once, or null.
Proceso ProcesoDelToken(HttpRequest request) => IdDelToken(request) is { } id ? Buscar(id) : null;

// The process endpoints answer 401 unless the token is for that process.
var api = app.MapGroup("/api/v1/Proceso/{id:guid}").AddEndpointFilter(async (context, next) =>
    IdDelToken(context.HttpContext.Request) == Guid.Parse((string)context.HttpContext.Request.RouteValues["id"])
        ? await next(context) : Results.Unauthorized());

api.MapGet("", (Guid id) => Buscar(id) is { } p ? Results.Ok(new { p.Nombre, p.Apellido1, p.Apellido2, p.FechaCaducidad }) : Results.NotFound());
api.MapGet("/Acciones", (Guid id) => { lock (procesos) return Results.Ok(Buscar(id)?.Acciones.ToList()); });
api.MapPost("/Estado", (Guid id, [Microsoft.AspNetCore.Mvc.FromBody] int estado) =>
{
    lock (procesos) Buscar(id).Estados.Add(new Estado(estado, "Presentado", DateTime.Now));
    return true;
});

var accion = api.MapGroup("/Accion/{accionId:int}");
accion.MapPost("/Estado", (Guid id, int accionId, [Microsoft.AspNetCore.Mvc.FromBody] int estado) =>
{
    if (BuscarAccion(id, accionId) is not { } a || estado < 1 || estado >= nombresEstado.Length)
        return false;
    AgregarEstado(a, estado);
    return true;
});
accion.MapGet("/Tipo", (Guid id, int accionId) => BuscarAccion(id, accionId)?.TipoAccion);
accion.MapGet("/DocumentoFirma", (Guid id, int accionId) => Pdf.Documento(Buscar(id), BuscarAccion(id, accionId), false));
accion.MapPost("/Firma", (Guid id, int accionId, HttpRequest r) => Results.Json($"{r.Scheme}://{r.Host}/firma/{id}/{accionId}"));
accion.MapPost("/Cumplimentar", (Guid id, int accionId, HttpRequest r) => Results.Json($"{r.Scheme}://{r.Host}/cuestionario/{id}/{accionId}"));
accion.MapPost("/GenerarDocumento", (Guid id, int accionId) =>
{
    if (BuscarAccion(id, accionId) is not { } a || !Tiene(a, 4))
        return false;
    AgregarEstado(a, 5);
    return true;
});

app.MapGet("/api/v1/Documento/{documentoId}", (string documentoId, HttpRequest r) =>
{
    var proceso = ProcesoDelToken(r);
    var a = proceso?.Acciones.FirstOrDefault(x => x.DocumentosAccion.Any(d => d.DocumentoId == documentoId));
    return a is null ? Results.Unauthorized() : Results.Ok(new { fichero = Pdf.Documento(proceso, a, false) });
});

app.MapGet("/api/v1/Firma/{negocioId}/Documento", (string negocioId, HttpRequest r) =>
{
    var proceso = ProcesoDelToken(r);
    var a = proceso?.Acciones.FirstOrDefault(x => x.NegocioId == negocioId);
    if (a is null)
        return Results.Unauthorized();
    return Tiene(a, 3) ? Results.Ok(Pdf.Documento(proceso, a, true)) : Results.NotFound();
});

// The signing and questionnaire services' pages: a form posted to the top window, which comes
// back to the portal's index/{id}.
string Pagina(string titulo, string contenido) =>
    $"<!DOCTYPE html><html lang=\"es\"><head><meta charset=\"utf-8\"><title>{titulo}</title></head><body><h1>{titulo}</h1>"
    + $"<form method=\"post\" target=\"_top\">{contenido}</form></body></html>";

app.MapGet("/firma/{id:guid}/{accionId:int}", (Guid id, int accionId) => BuscarAccion(id, accionId) is { } a
    ? Results.Content(Pagina("Firma", $"<p>{System.Net.WebUtility.HtmlEncode(a.DocumentosAccion.Last().Nombre)}</p><button type=\"submit\">Firmar</button>"), "text/html")
    : Results.NotFound());
app.MapPost("/firma/{id:guid}/{accionId:int}", (Guid id, int accionId) =>
{
    if (BuscarAccion(id, accionId) is not { } a)
        return Results.NotFound();
    AgregarEstado(a, 3);
    return Results.Redirect($"{portal}/index/{id}");
}).DisableAntiforgery();

app.MapGet("/cuestionario/{id:guid}/{accionId:int}", (Guid id, int accionId) => BuscarAccion(id, accionId) is { } a
    ? Results.Content(Pagina("Cuestionario", $"<p>{System.Net.WebUtility.HtmlEncode(a.Titulo)}</p><label>¿Padece alguna enfermedad crónica? <input name=\"respuesta\" required></label> <button type=\"submit\">Enviar</button>"), "text/html")
    : Results.NotFound());
app.MapPost("/cuestionario/{id:guid}/{accionId:int}", (Guid id, int accionId, HttpRequest r) =>
{
    if (BuscarAccion(id, accionId) is not { } a || !r.HasFormContentType)
        return Results.BadRequest();
    a.Respuesta = r.Form["respuesta"];
    AgregarEstado(a, 4);
    return Results.Redirect($"{portal}/index/{id}");
}).DisableAntiforgery();

app.Run();
