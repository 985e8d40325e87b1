/*
 * Helpers the integration tests share to seed the test database and to act as a logged-in browser.
 * EjecutarAsync runs SQL against the connection string the app itself is configured with, and
 * CrearUsuarioAsync and CrearConsultaAsync build on it to insert rows. IniciarSesionAsync posts
 * the login form through EnviarAsync, which first fetches the page to lift its antiforgery token.
 */
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MySql.Data.MySqlClient;
using System.Text.RegularExpressions;

namespace HelpDesk.Tests
{
    // Acceso directo a la base de pruebas y sesión de un usuario, como lo haría el navegador.
    internal static class Ayuda
    {
        public static async Task<object?> EjecutarAsync(WebApplicationFactory<Program> fabrica, string sql, params object[] valores)
        {
            var connectionString = fabrica.Services.GetRequiredService<IConfiguration>().GetConnectionString("MySqlHelpDesk");
            using (MySqlConnection con = new MySqlConnection(connectionString))
            {
                await con.OpenAsync();
                using (MySqlCommand cmd = new MySqlCommand(sql, con))
                {
                    for (int i = 0; i < valores.Length; i++)
                    {
                        // Values bind by position: the first becomes @p0, the second @p1, and so
                        // on.
                        cmd.Parameters.AddWithValue("@p" + i, valores[i]);
                    }
                    // Returns the first column of the first row, or null when no row comes back; a
                    // COUNT(*) arrives as a long, which is why tests compare it with 0L.
                    return await cmd.ExecuteScalarAsync();
                }
            }
        }

        public static async Task<string> CrearUsuarioAsync(WebApplicationFactory<Program> fabrica, string nombre, int dite = 0, string correo = "")
        {
            // Next's upper bound is exclusive, so the dni is an eight-digit number from 10000000
            // to 99999998, and every user gets the password 'secreta'.
            string dni = Random.Shared.Next(10000000, 99999999).ToString();
            await EjecutarAsync(fabrica, "INSERT INTO tb_usuarios (dni, nombre, clave, correo, dite) VALUES (@p0, @p1, SHA2('secreta', 256), @p2, @p3)",
                dni, nombre, correo, dite);
            return dni;
        }

        public static async Task<long> CrearConsultaAsync(WebApplicationFactory<Program> fabrica, string dni, string fecha, int estado, string observacion = "")
        {
            // The INSERT yields no result set, so the scalar is the id from SELECT
            // LAST_INSERT_ID() on the same connection.
            return Convert.ToInt64(await EjecutarAsync(fabrica, @"INSERT INTO tb_registros (fecha, hora, tipopregunta, observacion, archivo, dni, dni_monitor, estado)
                VALUES (@p0, '10:00:00', 'Prueba', @p1, '', @p2, '', @p3); SELECT LAST_INSERT_ID();", fecha, observacion, dni, estado));
        }

        // Carpeta del proyecto, donde está el Maildir del SMTP sustituto (stubs/maildir).
        public static string Raiz()
        {
            var carpeta = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test binaries until a folder containing stubs is found; one must
            // exist above them, or Parent becomes null and the loop fails.
            while (!Directory.Exists(Path.Combine(carpeta.FullName, "stubs")))
            {
                carpeta = carpeta.Parent!;
            }
            return carpeta.FullName;
        }

        public static string Token(string html)
        {
            // Groups[1] is empty when the page has no token field.
            return Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        }

        public static async Task<HttpResponseMessage> EnviarAsync(HttpClient cliente, string url, Dictionary<string, string> campos)
        {
            // The token comes from a GET of the url without its query, e.g. /Listado for
            // /Listado?handler=Eliminar, and the client's cookies keep the matching antiforgery
            // cookie. The caller's dictionary is modified.
            campos["__RequestVerificationToken"] = Token(await cliente.GetStringAsync(url.Split('?')[0]));
            return await cliente.PostAsync(url, new FormUrlEncodedContent(campos));
        }

        public static async Task<HttpClient> IniciarSesionAsync(WebApplicationFactory<Program> fabrica, string dni, string clave = "secreta")
        {
            // Redirects are not followed, so callers can assert on 302 responses; the login
            // response itself is not checked, and the session cookie stays in the client.
            var cliente = fabrica.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            await EnviarAsync(cliente, "/Login", new Dictionary<string, string> { ["Dni"] = dni, ["Clave"] = clave });
            return cliente;
        }
    }
}
