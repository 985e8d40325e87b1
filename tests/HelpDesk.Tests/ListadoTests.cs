/*
 * Integration tests for the /Listado page against the test database, each starting with freshly
 * created users so that counts only see their own rows. Users are seeded through Ayuda and logged
 * in through the real login form. They then drive the page's GET and its GuardarConsulta, Eliminar
 * and CerrarSesion handlers. Results are checked in the rendered HTML, in the database, in served
 * uploads and in the stub mail folder.
 */
using Microsoft.AspNetCore.Mvc.Testing;
using System.Net;
using System.Text.RegularExpressions;

namespace HelpDesk.Tests
{
    /// <summary>
    /// One factory instance is shared by all tests in this class, so rows written by one test stay
    /// visible to the others.
    /// </summary>
    public class ListadoTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> _fabrica;

        public ListadoTests(WebApplicationFactory<Program> fabrica)
        {
            _fabrica = fabrica;
        }

        [Fact]
        public async Task PaginaDeADiezYCadaUsuarioVeLasSuyasSalvoElDite()
        {
            string dni = await Ayuda.CrearUsuarioAsync(_fabrica, "Usuario Listado");
            string otro = await Ayuda.CrearUsuarioAsync(_fabrica, "Otro Usuario");
            string dite = await Ayuda.CrearUsuarioAsync(_fabrica, "Monitor Listado", dite: 1);
            // Eleven consults for one user: ten fill the first page and one spills onto page two.
            for (int i = 0; i < 11; i++)
            {
                await Ayuda.CrearConsultaAsync(_fabrica, dni, "2026-03-01", 0);
            }
            // Removes any rows already stored with this date, leaving only the one created next.
            await Ayuda.EjecutarAsync(_fabrica, "DELETE FROM tb_registros WHERE fecha = '2099-12-31'");
            await Ayuda.CrearConsultaAsync(_fabrica, otro, "2099-12-31", 0, "obs-" + otro);
            var cliente = await Ayuda.IniciarSesionAsync(_fabrica, dni);

            string pagina1 = await cliente.GetStringAsync("/Listado");
            string pagina2 = await cliente.GetStringAsync("/Listado?pageIndex=2");
            // A user created with dite 1 is expected to see another user's consult, unlike the
            // ordinary user.
            string deDite = await (await Ayuda.IniciarSesionAsync(_fabrica, dite)).GetStringAsync("/Listado");

            // Rows are counted by their idConsulta inputs, one per listed consult.
            Assert.Equal(10, Regex.Matches(pagina1, "name=\"idConsulta\"").Count);
            Assert.Single(Regex.Matches(pagina2, "name=\"idConsulta\""));
            Assert.DoesNotContain("obs-" + otro, pagina1 + pagina2);
            Assert.Contains("obs-" + otro, deDite);
        }

        [Fact]
        public async Task ElPanelCuentaRespondidasPendientesYLasSeriesPorMesYDia()
        {
            string dni = await Ayuda.CrearUsuarioAsync(_fabrica, "Usuario Panel");
            // States 0, 1 and 3: the assertions expect 0 to count as pending and both 1 and 3 as
            // answered, giving total 3, answered 2 and pending 1.
            await Ayuda.CrearConsultaAsync(_fabrica, dni, "2026-01-15", 0);
            await Ayuda.CrearConsultaAsync(_fabrica, dni, "2026-01-15", 1);
            await Ayuda.CrearConsultaAsync(_fabrica, dni, "2026-02-03", 3);
            var cliente = await Ayuda.IniciarSesionAsync(_fabrica, dni);

            string html = await cliente.GetStringAsync("/Listado");

            Assert.Contains("id=\"kpiTotal\">3<", html);
            Assert.Contains("id=\"kpiRespondidos\">2<", html);
            Assert.Contains("id=\"kpiPendientes\">1<", html);
            // Series group by month and by day: the two consults on 2026-01-15 give 2 for January
            // and 2 for that day, and the one on 2026-02-03 gives 1 for each.
            Assert.Contains("labels: ['2026-01','2026-02'], datasets: [{ label: 'Consultas por mes', data: [2,1] }]", html);
            Assert.Contains("labels: ['2026-01-15','2026-02-03'], datasets: [{ label: 'Consultas por día', data: [2,1] }]", html);
            // Only the two answered rows show the Respondida label.
            Assert.Equal(2, Regex.Matches(html, ">Respondida<").Count);
        }

        [Fact]
        public async Task NuevaConsultaGuardaElArchivoYAvisaAlMonitor()
        {
            string dni = await Ayuda.CrearUsuarioAsync(_fabrica, "Usuario Nueva");
            string correo = "monitor" + dni + "@example.com";
            string monitor = await Ayuda.CrearUsuarioAsync(_fabrica, "Monitor Nueva", dite: 1, correo: correo);
            var cliente = await Ayuda.IniciarSesionAsync(_fabrica, dni);
            // Built by hand as multipart content because EnviarAsync sends url-encoded fields,
            // which cannot carry the file; the token is taken from /Listado directly.
            var formulario = new MultipartFormDataContent
            {
                { new StringContent(Ayuda.Token(await cliente.GetStringAsync("/Listado"))), "__RequestVerificationToken" },
                { new StringContent("Prueba"), "TipoPregunta" },
                { new StringContent(monitor), "DniMonitor" },
                { new StringContent("No abre el reporte"), "Observacion" },
                { new StringContent("contenido adjunto"), "ArchivoAdjunto", "adjunto.txt" }
            };

            // A successful save answers with a redirect, which the client does not follow.
            var respuesta = await cliente.PostAsync("/Listado?handler=GuardarConsulta", formulario);

            Assert.Equal(HttpStatusCode.Redirect, respuesta.StatusCode);
            // The new row is found by the pair of fresh dnis, so exactly one row should match.
            long id = Convert.ToInt64(await Ayuda.EjecutarAsync(_fabrica, "SELECT id FROM tb_registros WHERE dni = @p0 AND dni_monitor = @p1", dni, monitor));
            string archivo = (string)(await Ayuda.EjecutarAsync(_fabrica, "SELECT archivo FROM tb_registros WHERE id = @p0", id))!;
            // The stored name keeps the uploaded file name after a prefix ending in an underscore.
            Assert.EndsWith("_adjunto.txt", archivo);
            var descarga = await cliente.GetAsync("/uploads/" + archivo);
            Assert.Equal("contenido adjunto", await descarga.Content.ReadAsStringAsync());
            // Served uploads must download as attachments, with nosniff and a script-blocking
            // policy.
            Assert.Equal("attachment", descarga.Content.Headers.ContentDisposition!.DispositionType);
            Assert.Equal("nosniff", descarga.Headers.GetValues("X-Content-Type-Options").Single());
            Assert.Equal("script-src 'none'", descarga.Headers.GetValues("Content-Security-Policy").Single());
            // The stub SMTP server drops each message as a file in stubs/maildir/new; one must be
            // addressed to the monitor's correo and name the new id in its subject.
            Assert.Contains(Directory.GetFiles(Path.Combine(Ayuda.Raiz(), "stubs", "maildir", "new")).Select(File.ReadAllText),
                mensaje => mensaje.Contains("To: " + correo) && mensaje.Contains($"Subject: [NUEVO TICKET DE CONSULTA #{id}] - Prueba"));
        }

        [Fact]
        public async Task SinTipoDePreguntaMuestraElMensajeYNoGuarda()
        {
            string dni = await Ayuda.CrearUsuarioAsync(_fabrica, "Usuario Sin Tipo");
            var cliente = await Ayuda.IniciarSesionAsync(_fabrica, dni);

            // Url-encoded post with an empty TipoPregunta; DniMonitor reuses the user's own dni
            // only to fill the field.
            var respuesta = await Ayuda.EnviarAsync(cliente, "/Listado?handler=GuardarConsulta",
                new Dictionary<string, string> { ["TipoPregunta"] = "", ["DniMonitor"] = dni, ["Observacion"] = "x" });

            // The handler re-renders the page with an open dialog carrying the message instead of
            // redirecting.
            Assert.Matches("<dialog open=\"open\">\\s*<p>Por favor seleccione un tipo de pregunta.</p>", await respuesta.Content.ReadAsStringAsync());
            Assert.Equal(0L, await Ayuda.EjecutarAsync(_fabrica, "SELECT COUNT(*) FROM tb_registros WHERE dni = @p0", dni));
        }

        [Fact]
        public async Task EliminaSoloLaPropiaConSuRespuesta()
        {
            string dni = await Ayuda.CrearUsuarioAsync(_fabrica, "Usuario Elimina");
            string otro = await Ayuda.CrearUsuarioAsync(_fabrica, "Otro Elimina");
            long propia = await Ayuda.CrearConsultaAsync(_fabrica, dni, "2026-04-01", 1);
            long ajena = await Ayuda.CrearConsultaAsync(_fabrica, otro, "2026-04-01", 0);
            // A tb_respuestas row sharing the consult's id, so the test can check that deleting
            // the consult removes it too.
            await Ayuda.EjecutarAsync(_fabrica, "INSERT INTO tb_respuestas (id) VALUES (@p0)", propia);
            var cliente = await Ayuda.IniciarSesionAsync(_fabrica, dni);

            // Both deletions are posted by the same user, and only the user's own one may take
            // effect.
            foreach (long id in new[] { propia, ajena })
            {
                await Ayuda.EnviarAsync(cliente, "/Listado?handler=Eliminar", new Dictionary<string, string> { ["idConsulta"] = id.ToString() });
            }

            Assert.Equal(0L, await Ayuda.EjecutarAsync(_fabrica, "SELECT COUNT(*) FROM tb_registros WHERE id = @p0", propia));
            Assert.Equal(0L, await Ayuda.EjecutarAsync(_fabrica, "SELECT COUNT(*) FROM tb_respuestas WHERE id = @p0", propia));
            Assert.Equal(1L, await Ayuda.EjecutarAsync(_fabrica, "SELECT COUNT(*) FROM tb_registros WHERE id = @p0", ajena));
        }

        [Fact]
        public async Task CerrarSesionDevuelveALogin()
        {
            string dni = await Ayuda.CrearUsuarioAsync(_fabrica, "Usuario Salida");
            var cliente = await Ayuda.IniciarSesionAsync(_fabrica, dni);

            // An empty field set still gets the antiforgery token added by EnviarAsync.
            await Ayuda.EnviarAsync(cliente, "/Listado?handler=CerrarSesion", new Dictionary<string, string>());
            // With the session ended, /Listado redirects instead of rendering.
            var respuesta = await cliente.GetAsync("/Listado");

            Assert.Equal(HttpStatusCode.Redirect, respuesta.StatusCode);
            Assert.Equal("/Login", respuesta.Headers.Location!.AbsolutePath);
        }
    }
}
