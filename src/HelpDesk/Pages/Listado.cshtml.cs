/*
 * Backs a help desk page where a signed-in user files questions ("consultas") to a monitor, sees a
 * paged list of them with counters and charts, and deletes their own. Every handler first reads
 * the user's identity from claims. It then either reloads the lists, counters and chart data from
 * MySQL, or acts and redirects back to the page. A new question saves its optional attachment
 * under wwwroot/uploads and inserts a row with state 0. It then looks up the chosen monitor's
 * email and sends an HTML notice over SMTP. That notice's result does not change the response.
 * Every database helper opens its own connection from the "MySqlHelpDesk" connection string.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Hosting;
using MySql.Data.MySqlClient;
using System.Data;
using System.Security.Claims;
using System.Net.Mail;
using System.Net;

namespace HelpDesk.Pages
{
    /// <summary>
    /// Every handler here, including the post handlers, needs a signed-in cookie identity;
    /// anonymous requests are sent to the login path set up in Program.cs.
    /// </summary>
    [Authorize] // EXIGE AUTENTICACIÓN OBLIGATORIA
    public class ListadoModel : PageModel
    {
        /// <summary>
        /// Supplies the "MySqlHelpDesk" connection string and the Smtp:Host, Smtp:Port and
        /// Smtp:Clave settings used for mail.
        /// </summary>
        private readonly IConfiguration _configuration;
        /// <summary>
        /// WebRootPath from here roots both the uploads folder and the two banner images embedded
        /// in the notification email.
        /// </summary>
        private readonly IWebHostEnvironment _environment;

        public ListadoModel(IConfiguration configuration, IWebHostEnvironment environment)
        {
            _configuration = configuration;
            _environment = environment;
        }

        /// <summary>
        /// Filled from the NameIdentifier claim on each request; it filters the list, the counters
        /// and deletions, and is stored as the author of new rows.
        /// </summary>
        public string DniUsuario { get; set; } = string.Empty;
        public string NombreUsuario { get; set; } = string.Empty;
        /// <summary>
        /// Holds only the rows of the current page, not the full result; see CargarListadoAsync.
        /// </summary>
        public DataTable TablaConsultas { get; set; } = new DataTable();
        
        /// <summary>
        /// Stays 1 on post handlers, so a form error re-renders the first page of the list.
        /// </summary>
        public int PaginaActual { get; set; } = 1;
        public int TotalPaginas { get; set; } = 1;
        public const int TamanoPagina = 10;

        /// <summary>
        /// These four hold JavaScript array literals written straight into the page for the charts;
        /// they stay "[]" when the user has no rows.
        /// </summary>
        public string MesesLabelsJS { get; set; } = "[]";
        public string MesesDataJS { get; set; } = "[]";
        public string DiasLabelsJS { get; set; } = "[]";
        public string DiasDataJS { get; set; } = "[]";

        [BindProperty]
        public string TipoPregunta { get; set; } = string.Empty;

        [BindProperty]
        public string DniMonitor { get; set; } = string.Empty; 

        [BindProperty]
        public string Observacion { get; set; } = string.Empty;

        [BindProperty]
        public IFormFile? ArchivoAdjunto { get; set; }

        public List<SelectListItem> ListaTiposPregunta { get; set; } = new List<SelectListItem>();
        public List<SelectListItem> ListaMonitores { get; set; } = new List<SelectListItem>();

        /// <summary>
        /// Any non-zero value widens the listing to every user's rows; the counters and charts stay
        /// limited to the current user.
        /// </summary>
        public int EsDite { get; set; } = 0; 
        public int KpiTotal { get; set; } = 0;
        public int KpiRespondidos { get; set; } = 0;
        /// <summary>
        /// Derived as KpiTotal minus KpiRespondidos, so any state other than 1 or 3, including the
        /// initial 0, counts as pending.
        /// </summary>
        public int KpiPendientes { get; set; } = 0;

        /// <summary>
        /// When set with AbrirModalError, the page re-renders with this text shown as an error
        /// instead of redirecting.
        /// </summary>
        public string? MensajeModal { get; set; } = null;
        public bool AbrirModalError { get; set; } = false;

        public async Task<IActionResult> OnGetAsync(int pageIndex = 1)
        {
            // Must run before the loaders, because CargarListadoAsync reads EsDite and all three
            // use DniUsuario.
            ObtenerDatosUsuarioClaims();
            PaginaActual = pageIndex;

            await CargarDesplegablesAsync();
            await CargarDashboardDataAsync(DniUsuario);
            await CargarListadoAsync(DniUsuario, PaginaActual);

            return Page();
        }

        /// <summary>
        /// Saves the attachment first, then inserts the row, then mails the monitor. An upload
        /// failure stops before any insert, and mail failures are swallowed. Success redirects so a
        /// browser refresh does not post again.
        /// </summary>
        public async Task<IActionResult> OnPostGuardarConsultaAsync()
        {
            ObtenerDatosUsuarioClaims();

            // The dropdown placeholder posts an empty value, so this catches a form submitted
            // without a real choice.
            if (string.IsNullOrEmpty(TipoPregunta) || TipoPregunta == "")
            {
                MensajeModal = "Por favor seleccione un tipo de pregunta.";
                AbrirModalError = true;
                // A re-rendered page gets no OnGet run, so the dropdowns, counters and list must
                // be loaded again here or they would render empty.
                await CargarTodoAsync();
                return Page();
            }

            if (string.IsNullOrEmpty(DniMonitor) || DniMonitor == "")
            {
                MensajeModal = "Por favor seleccione el monitor a quien va dirigida la pregunta.";
                AbrirModalError = true;
                await CargarTodoAsync();
                return Page();
            }

            // Date and time are stored as separate text columns in these formats; the listing
            // sorts on fecha then hora.
            string fechaActual = DateTime.Now.ToString("yyyy-MM-dd");
            string horaActual = DateTime.Now.ToString("HH:mm:ss");
            string nombreArchivo = string.Empty;
            // Remains 0 if the scalar comes back null, which skips the email step below.
            long idConsultaCreada = 0; 

            // A missing or zero-byte file is not an error; the row is then stored with an empty
            // archivo value.
            if (ArchivoAdjunto != null && ArchivoAdjunto.Length > 0)
            {
                try
                {
                    string carpetaUploads = Path.Combine(_environment.WebRootPath, "uploads");
                    if (!Directory.Exists(carpetaUploads))
                    {
                        // Creates the uploads folder on the first upload.
                        Directory.CreateDirectory(carpetaUploads);
                    }

                    // GetFileName drops any directory part the client sent, and the
                    // seconds-resolution timestamp prefix keeps names apart. Two uploads of the
                    // same name in the same second map to one path, and FileMode.Create overwrites
                    // it.
                    nombreArchivo = DateTime.Now.ToString("yyyyMMddHHmmss_") + Path.GetFileName(ArchivoAdjunto.FileName);
                    string rutaArchivo = Path.Combine(carpetaUploads, nombreArchivo);

                    using (var stream = new FileStream(rutaArchivo, FileMode.Create))
                    {
                        await ArchivoAdjunto.CopyToAsync(stream);
                    }
                }
                catch (Exception ex)
                {
                    MensajeModal = "Error al subir archivo: " + ex.Message;
                    AbrirModalError = true;
                    await CargarTodoAsync();
                    return Page();
                }
            }

            var connectionString = _configuration.GetConnectionString("MySqlHelpDesk") ?? string.Empty;
            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    await con.OpenAsync();
                    // The INSERT and SELECT LAST_INSERT_ID() run as one command on one connection,
                    // so the scalar returned is the id generated by this insert.
                    string query = @"INSERT INTO tb_registros 
                                          (fecha, hora, tipopregunta, observacion, archivo, dni, dni_monitor, estado) 
                                          VALUES 
                                          (@fecha, @hora, @tipopregunta, @observacion, @archivo, @dni, @dni_monitor, @estado);
                                          SELECT LAST_INSERT_ID();";

                    using (MySqlCommand cmd = new MySqlCommand(query, con))
                    {
                        cmd.Parameters.AddWithValue("@fecha", fechaActual);
                        cmd.Parameters.AddWithValue("@hora", horaActual);
                        cmd.Parameters.AddWithValue("@tipopregunta", TipoPregunta);
                        // A null Observacion is stored as an empty string, never as NULL.
                        cmd.Parameters.AddWithValue("@observacion", Observacion?.Trim() ?? string.Empty);
                        cmd.Parameters.AddWithValue("@archivo", nombreArchivo);
                        cmd.Parameters.AddWithValue("@dni", DniUsuario);
                        cmd.Parameters.AddWithValue("@dni_monitor", DniMonitor); 
                        // New questions start in state 0, which the counters treat as pending
                        // until it becomes 1 or 3.
                        cmd.Parameters.AddWithValue("@estado", 0);

                        object? resultado = await cmd.ExecuteScalarAsync();
                        if (resultado != null)
                        {
                            idConsultaCreada = Convert.ToInt64(resultado);
                        }
                    }
                }

                if (idConsultaCreada > 0)
                {
                    string correoMonitor = await ObtenerCorreoMonitorAsync(DniMonitor);
                    // The bool result is ignored, so a missing monitor email or an SMTP failure
                    // still ends in the redirect below.
                    EnviarNotificacionCorreo(idConsultaCreada, DniUsuario, NombreUsuario, TipoPregunta, Observacion, fechaActual, horaActual, correoMonitor);
                }

                return RedirectToPage("/Listado");
            }
            catch (Exception ex)
            {
                MensajeModal = "Error al registrar: " + ex.Message;
                AbrirModalError = true;
                await CargarTodoAsync();
                return Page();
            }
        }

        /// <summary>
        /// The dni condition limits deletion to the caller's own rows, even when EsDite is set.
        /// Answers are removed only when a row was actually deleted, so an unknown or foreign id
        /// changes nothing. The attachment file stays on disk.
        /// </summary>
        public async Task<IActionResult> OnPostEliminarAsync(int idConsulta)
        {
            ObtenerDatosUsuarioClaims();
            var connectionString = _configuration.GetConnectionString("MySqlHelpDesk") ?? string.Empty;
            using (MySqlConnection con = new MySqlConnection(connectionString))
            {
                await con.OpenAsync();

                int filasEliminadas;
                string query = "DELETE FROM tb_registros WHERE id = @ID AND dni = @DNI";
                using (MySqlCommand cmd = new MySqlCommand(query, con))
                {
                    cmd.Parameters.AddWithValue("@ID", idConsulta);
                    cmd.Parameters.AddWithValue("@DNI", DniUsuario);
                    filasEliminadas = await cmd.ExecuteNonQueryAsync();
                }

                if (filasEliminadas > 0)
                {
                    // Answers are matched on their id column against the deleted question's id;
                    // this runs on the same open connection after the first delete.
                    string queryResp = "DELETE FROM tb_respuestas WHERE id = @ID";
                    using (MySqlCommand cmdResp = new MySqlCommand(queryResp, con))
                    {
                        cmdResp.Parameters.AddWithValue("@ID", idConsulta);
                        await cmdResp.ExecuteNonQueryAsync();
                    }
                }
            }
            return RedirectToPage("/Listado");
        }

        // Manejador de cierre de sesión
        public async Task<IActionResult> OnPostCerrarSesionAsync()
        {
            // "Cookies" must match the scheme name registered in Program.cs, or the authentication
            // cookie would not be cleared.
            await HttpContext.SignOutAsync("Cookies");
            return RedirectToPage("/Login");
        }

        /// <summary>
        /// Handlers must call this first on every request, because the identity values are
        /// properties of this page model, not values carried between requests.
        /// </summary>
        private void ObtenerDatosUsuarioClaims()
        {
            DniUsuario = User.FindFirstValue(ClaimTypes.NameIdentifier) ?? string.Empty;
            // Falls back to "USUARIO" when the identity has no name; this name appears in the
            // notification email.
            NombreUsuario = User.Identity?.Name ?? "USUARIO";
            string? diteClaim = User.FindFirstValue("UsuarioDite");
            // Convert.ToInt32 throws on a non-numeric claim value; an absent or empty claim gives
            // 0, the plain-user view.
            EsDite = !string.IsNullOrEmpty(diteClaim) ? Convert.ToInt32(diteClaim) : 0;
        }

        /// <summary>
        /// Reloads everything OnGetAsync loads, for post handlers that re-render the page after an
        /// error.
        /// </summary>
        private async Task CargarTodoAsync()
        {
            await CargarDesplegablesAsync();
            await CargarDashboardDataAsync(DniUsuario);
            await CargarListadoAsync(DniUsuario, PaginaActual);
        }

        private async Task CargarDesplegablesAsync()
        {
            var connectionString = _configuration.GetConnectionString("MySqlHelpDesk") ?? string.Empty;
            using (MySqlConnection con = new MySqlConnection(connectionString))
            {
                await con.OpenAsync();
                string queryTipos = "SELECT pregunta FROM tb_tipopregunta ORDER BY pregunta ASC";
                using (MySqlCommand cmd = new MySqlCommand(queryTipos, con))
                using (var dr = await cmd.ExecuteReaderAsync())
                {
                    // The placeholder's empty value is what OnPostGuardarConsultaAsync rejects as
                    // "no type chosen".
                    ListaTiposPregunta = new List<SelectListItem>
                    {
                        new SelectListItem("-- Seleccione Tipo de Pregunta --", "")
                    };
                    while (await dr.ReadAsync())
                    {
                        string valor = dr["pregunta"].ToString() ?? string.Empty;
                        ListaTiposPregunta.Add(new SelectListItem(valor, valor));
                    }
                }

                // Only users with dite = 1 are offered as monitors; each option shows the
                // upper-cased name and posts the dni, which becomes dni_monitor.
                string queryMonitores = "SELECT dni, UPPER(nombre) AS nombre FROM tb_usuarios WHERE dite = 1 ORDER BY nombre ASC";
                using (MySqlCommand cmd = new MySqlCommand(queryMonitores, con))
                using (var dr = await cmd.ExecuteReaderAsync())
                {
                    ListaMonitores = new List<SelectListItem>
                    {
                        new SelectListItem("-- Seleccione Monitor --", "")
                    };
                    while (await dr.ReadAsync())
                    {
                        string dniM = dr["dni"].ToString() ?? string.Empty;
                        string nombreM = dr["nombre"].ToString() ?? string.Empty;
                        ListaMonitores.Add(new SelectListItem(nombreM, dniM));
                    }
                }
            }
        }

        /// <summary>
        /// Loads every matching row and pages in memory. For example, 23 rows give TotalPaginas =
        /// ceil(2.3) = 3, and page 3 skips 20 and takes rows 21 to 23. A page past the end yields
        /// an empty table. A pageIndex of 0 or below makes Skip's count non-positive, so it returns
        /// the first page.
        /// </summary>
        private async Task CargarListadoAsync(string dni, int pageIndex)
        {
            var connectionString = _configuration.GetConnectionString("MySqlHelpDesk") ?? string.Empty;
            using (MySqlConnection con = new MySqlConnection(connectionString))
            {
                await con.OpenAsync();
                
                // EsDite must already be set by ObtenerDatosUsuarioClaims. With 0 the user sees
                // only their own rows; otherwise the second query returns all rows. The LEFT JOIN
                // keeps rows whose monitor dni matches no user, with a null monitor name.
                string queryListado = EsDite == 0
                    ? @"SELECT a.id, a.estado, a.fecha, a.hora, UPPER(b.nombre) AS Nombre, b.celular, b.ipress, 
                               a.tipopregunta, a.observacion, a.archivo, a.dni, UPPER(mon.nombre) AS nombre_monitor
                        FROM tb_registros a
                        INNER JOIN tb_usuarios b ON b.dni = a.dni
                        LEFT JOIN tb_usuarios mon ON a.dni_monitor = mon.dni
                        WHERE a.dni = @dni 
                        ORDER BY a.fecha DESC, a.hora DESC"
                    : @"SELECT a.id, a.estado, a.fecha, a.hora, UPPER(b.nombre) AS Nombre, b.celular, b.ipress, 
                               a.tipopregunta, a.observacion, a.archivo, a.dni, UPPER(mon.nombre) AS nombre_monitor
                        FROM tb_registros a
                        INNER JOIN tb_usuarios b ON b.dni = a.dni
                        LEFT JOIN tb_usuarios mon ON a.dni_monitor = mon.dni
                        ORDER BY a.fecha DESC, a.hora DESC";

                using (MySqlCommand cmd = new MySqlCommand(queryListado, con))
                {
                    // Added for both queries; the all-rows query has no @dni placeholder and
                    // leaves it unused.
                    cmd.Parameters.AddWithValue("@dni", dni);
                    using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                    {
                        DataTable dtCompleto = new DataTable();
                        da.Fill(dtCompleto);

                        int total = dtCompleto.Rows.Count;
                        TotalPaginas = (int)Math.Ceiling((double)total / TamanoPagina);
                        // With zero rows the ceiling is 0, forced to 1 so the pager always shows
                        // one page.
                        if (TotalPaginas == 0) TotalPaginas = 1;

                        // Clone copies only the columns, giving ImportRow a matching empty table
                        // to copy the page's rows into.
                        TablaConsultas = dtCompleto.Clone();
                        var paginado = dtCompleto.AsEnumerable()
                            .Skip((pageIndex - 1) * TamanoPagina)
                            .Take(TamanoPagina);

                        foreach (var row in paginado)
                        {
                            TablaConsultas.ImportRow(row);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counters and charts are always scoped to the given dni, whatever EsDite is. Three
        /// queries run in turn on one connection, each reader closed before the next command.
        /// </summary>
        private async Task CargarDashboardDataAsync(string dni)
        {
            var connectionString = _configuration.GetConnectionString("MySqlHelpDesk") ?? string.Empty;
            using (MySqlConnection con = new MySqlConnection(connectionString))
            {
                await con.OpenAsync();
                
                // With no rows COUNT gives 0 but SUM gives NULL, which the DBNull checks below
                // turn into 0.
                string queryTotales = @"SELECT 
                                    COUNT(*) AS Total,
                                    SUM(CASE WHEN estado IN (1, 3) THEN 1 ELSE 0 END) AS Respondidos
                                  FROM tb_registros 
                                  WHERE dni = @DNI";
                using (MySqlCommand cmd = new MySqlCommand(queryTotales, con))
                {
                    cmd.Parameters.AddWithValue("@DNI", dni);
                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        if (await dr.ReadAsync())
                        {
                            KpiTotal = dr["Total"] != DBNull.Value ? Convert.ToInt32(dr["Total"]) : 0;
                            KpiRespondidos = dr["Respondidos"] != DBNull.Value ? Convert.ToInt32(dr["Respondidos"]) : 0;
                            KpiPendientes = KpiTotal - KpiRespondidos;
                        }
                    }
                }

                // Ascending order with LIMIT 12 keeps the earliest twelve months that have rows,
                // oldest first.
                string queryPorMes = @"SELECT DATE_FORMAT(fecha, '%Y-%m') AS Mes, COUNT(*) AS Cantidad
                                      FROM tb_registros WHERE dni = @DNI
                                      GROUP BY DATE_FORMAT(fecha, '%Y-%m') ORDER BY Mes ASC LIMIT 12";
                using (MySqlCommand cmd = new MySqlCommand(queryPorMes, con))
                {
                    cmd.Parameters.AddWithValue("@DNI", dni);
                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        var labelsList = new List<string>();
                        var dataList = new List<int>();
                        while (await dr.ReadAsync())
                        {
                            // Each label is wrapped in single quotes so the joined result is a JS
                            // string array, e.g. ['YYYY-MM','YYYY-MM'], next to a data array such
                            // as [4,7].
                            labelsList.Add("'" + dr["Mes"].ToString() + "'");
                            dataList.Add(Convert.ToInt32(dr["Cantidad"]));
                        }
                        MesesLabelsJS = "[" + string.Join(",", labelsList) + "]";
                        MesesDataJS = "[" + string.Join(",", dataList) + "]";
                    }
                }

                // Descending order with LIMIT 15 picks the fifteen most recent days with rows; the
                // loop below flips them back to chronological order.
                string queryPorDia = @"SELECT DATE_FORMAT(fecha, '%Y-%m-%d') AS Dia, COUNT(*) AS Cantidad
                                     FROM tb_registros WHERE dni = @DNI
                                     GROUP BY DATE_FORMAT(fecha, '%Y-%m-%d') ORDER BY Dia DESC LIMIT 15";
                using (MySqlCommand cmd = new MySqlCommand(queryPorDia, con))
                {
                    cmd.Parameters.AddWithValue("@DNI", dni);
                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        var labelsList = new List<string>();
                        var dataList = new List<int>();
                        DataTable dtTemporal = new DataTable();
                        dtTemporal.Load(dr);

                        // Walking the loaded rows backwards turns the newest-first result into
                        // oldest-first. Rows for days 12, 11, 10 come out as 10, 11, 12.
                        for (int i = dtTemporal.Rows.Count - 1; i >= 0; i--)
                        {
                            labelsList.Add("'" + dtTemporal.Rows[i]["Dia"].ToString() + "'");
                            dataList.Add(Convert.ToInt32(dtTemporal.Rows[i]["Cantidad"]));
                        }
                        DiasLabelsJS = "[" + string.Join(",", labelsList) + "]";
                        DiasDataJS = "[" + string.Join(",", dataList) + "]";
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty string when no user has that dni or the correo column is NULL;
        /// EnviarNotificacionCorreo then returns false without sending.
        /// </summary>
        private async Task<string> ObtenerCorreoMonitorAsync(string dniMonitor)
        {
            string correo = string.Empty;
            var connectionString = _configuration.GetConnectionString("MySqlHelpDesk") ?? string.Empty;
            using (MySqlConnection con = new MySqlConnection(connectionString))
            {
                await con.OpenAsync();
                string query = "SELECT correo FROM tb_usuarios WHERE dni = @dni LIMIT 1";
                using (MySqlCommand cmd = new MySqlCommand(query, con))
                {
                    cmd.Parameters.AddWithValue("@dni", dniMonitor);
                    object? result = await cmd.ExecuteScalarAsync();
                    if (result != null && result != DBNull.Value)
                    {
                        correo = result.ToString()?.Trim() ?? string.Empty;
                    }
                }
            }
            return correo;
        }

        /// <summary>
        /// Returns true only when the message was handed to the SMTP server. Any exception,
        /// including bad settings or a refused send, is caught and reported as false, and no
        /// exception reaches the caller. The send is synchronous, so the request waits on it.
        /// </summary>
        private bool EnviarNotificacionCorreo(long idConsulta, string dni, string usuario, string tipoPregunta, string detalle, string fecha, string hora, string correoDestinoMonitor)
        {
            if (string.IsNullOrWhiteSpace(correoDestinoMonitor)) return false;

            try
            {
                // SecurityProtocol is a static setting, so this assignment applies to the whole
                // process, not just this message.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                string host = _configuration["Smtp:Host"] ?? string.Empty;
                // GetValue<int> yields 0 when Smtp:Port is missing.
                int port = _configuration.GetValue<int>("Smtp:Port");
                string fromEmail = "helpdesk@helpdesk.example";
                // The login password comes from configuration; the sender address above doubles as
                // the SMTP user name.
                string clave = _configuration["Smtp:Clave"] ?? string.Empty;

                using (MailMessage mail = new MailMessage())
                {
                    mail.From = new MailAddress(fromEmail, "Sistema HelpDesk");
                    mail.To.Add(correoDestinoMonitor.Trim());

                    mail.Subject = $"[NUEVO TICKET DE CONSULTA #{idConsulta}] - {tipoPregunta}";
                    mail.SubjectEncoding = System.Text.Encoding.UTF8;

                    // The two cid: image references resolve only through LinkedResources whose
                    // ContentId matches, added below. The observation text goes through
                    // HtmlEncode, so markup in it shows as text.
                    string htmlBody = $@"
        <div style='font-family: Arial, sans-serif; color: #1e293b; max-width: 600px; border: 1px solid #e2e8f0; border-radius: 12px; padding: 20px; background-color: #ffffff; margin: 0 auto;'>
            <div style='text-align: center; margin-bottom: 15px;'>
                <img src='cid:bannerImg' alt='Banner HelpDesk' style='max-width: 100%; height: auto; border-radius: 8px;' />
            </div>
            <h2 style='color: #2563eb; margin-top: 0;'>Nueva Consulta Registrada</h2>
            <p style='color: #64748b; font-size: 14px;'>Estimado Monitor, se le ha asignado un nuevo ticket de consulta:</p>
            <hr style='border: 0; border-top: 1px solid #e2e8f0;' />
            <table style='width: 100%; border-collapse: collapse; margin-top: 15px; margin-bottom: 20px;'>
                <tr><td style='padding: 8px 0; font-weight: bold; width: 35%; color: #475569;'>ID Ticket:</td><td style='padding: 8px 0; color: #0284c7; font-weight: bold;'>#{idConsulta}</td></tr>
                <tr><td style='padding: 8px 0; font-weight: bold; color: #475569;'>DNI Usuario:</td><td style='padding: 8px 0;'>{dni}</td></tr>
                <tr><td style='padding: 8px 0; font-weight: bold; color: #475569;'>Nombre:</td><td style='padding: 8px 0;'>{usuario}</td></tr>
                <tr><td style='padding: 8px 0; font-weight: bold; color: #475569;'>Tipo Pregunta:</td><td style='padding: 8px 0;'>{tipoPregunta}</td></tr>
                <tr><td style='padding: 8px 0; font-weight: bold; color: #475569;'>Fecha y Hora:</td><td style='padding: 8px 0;'>{fecha} {hora}</td></tr>
                <tr><td style='padding: 8px 0; font-weight: bold; color: #475569; vertical-align: top;'>Observación:</td><td style='padding: 8px 0; background-color: #f8fafc; border-radius: 6px; padding: 10px;'>{System.Net.WebUtility.HtmlEncode(detalle)}</td></tr>
            </table>
            <div style='text-align: center; margin-top: 20px; border-top: 1px solid #e2e8f0; padding-top: 15px;'>
                <img src='cid:bannerFooterImg' alt='Pie de página HelpDesk' style='width: 100%; max-width: 100%; height: auto; display: block; border-radius: 6px;' />
            </div>
        </div>";

                    // An HTML alternate view, not mail.Body, is used because only an AlternateView
                    // can carry the linked banner images.
                    AlternateView htmlView = AlternateView.CreateAlternateViewFromString(htmlBody, System.Text.Encoding.UTF8, "text/html");

                    // Anexamos el banner superior
                    string rutaImagenSuperior = Path.Combine(_environment.WebRootPath, "img", "bannerhelpdesk.png");
                    // If a banner file is missing, no resource is attached and that image stays
                    // unresolved in the message, but the mail is still sent.
                    if (System.IO.File.Exists(rutaImagenSuperior))
                    {
                        LinkedResource bannerResource = new LinkedResource(rutaImagenSuperior, "image/png")
                        {
                            ContentId = "bannerImg"
                        };
                        htmlView.LinkedResources.Add(bannerResource);
                    }

                    // Anexamos el banner inferior
                    string rutaImagenInferior = Path.Combine(_environment.WebRootPath, "img", "bannerhelpdesk2.png");
                    if (System.IO.File.Exists(rutaImagenInferior))
                    {
                        LinkedResource bannerResourceFooter = new LinkedResource(rutaImagenInferior, "image/png")
                        {
                            ContentId = "bannerFooterImg"
                        };
                        htmlView.LinkedResources.Add(bannerResourceFooter);
                    }

                    mail.AlternateViews.Add(htmlView);

                    using (SmtpClient smtp = new SmtpClient(host, port))
                    {
                        smtp.UseDefaultCredentials = false;
                        // Default credentials are turned off first so these explicit credentials
                        // are the ones sent; EnableSsl makes the client require TLS with the
                        // server.
                        smtp.Credentials = new NetworkCredential(fromEmail, clave);
                        smtp.EnableSsl = true;
                        smtp.Send(mail);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

    }
}
