/*
 * Signs a user in from a posted Dni and Clave. OnPostAsync looks for one tb_usuarios row whose dni
 * matches the trimmed Dni and whose clave equals SHA2 of the posted Clave. On a match it issues a
 * cookie holding the user's dni, nombre and dite as claims and redirects to /Listado. Empty input
 * or no matching row re-renders the page with Mensaje set instead.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using MySql.Data.MySqlClient;
using System.Security.Claims;

namespace HelpDesk.Pages
{
    public class LoginModel : PageModel
    {
        private readonly IConfiguration _configuration;

        public LoginModel(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        [BindProperty]
        public string Dni { get; set; } = string.Empty;

        [BindProperty]
        public string Clave { get; set; } = string.Empty;

        /// <summary>
        /// Null on GET; it is set only when a post fails.
        /// </summary>
        public string? Mensaje { get; set; } = null;

        public void OnGet()
        {
        }

        public async Task<IActionResult> OnPostAsync()
        {
            // Dni is checked for whitespace but Clave only for emptiness, so a password made of
            // spaces still reaches the query.
            if (string.IsNullOrWhiteSpace(Dni) || string.IsNullOrEmpty(Clave))
            {
                Mensaje = "Ingrese su DNI y su clave.";
                return Page();
            }

            var connectionString = _configuration.GetConnectionString("MySqlHelpDesk") ?? string.Empty;
            using (MySqlConnection con = new MySqlConnection(connectionString))
            {
                await con.OpenAsync();
                // SHA2(@clave, 256) hashes the posted Clave in the database and compares it with
                // the stored value; LIMIT 1 keeps only the first match.
                string query = "SELECT dni, nombre, dite FROM tb_usuarios WHERE dni = @dni AND clave = SHA2(@clave, 256) LIMIT 1";
                using (MySqlCommand cmd = new MySqlCommand(query, con))
                {
                    cmd.Parameters.AddWithValue("@dni", Dni.Trim());
                    cmd.Parameters.AddWithValue("@clave", Clave);
                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        if (!await dr.ReadAsync())
                        {
                            Mensaje = "DNI o clave incorrectos.";
                            return Page();
                        }

                        var claims = new List<Claim>
                        {
                            new Claim(ClaimTypes.NameIdentifier, dr["dni"].ToString() ?? string.Empty),
                            new Claim(ClaimTypes.Name, dr["nombre"].ToString() ?? string.Empty),
                            new Claim("UsuarioDite", dr["dite"].ToString() ?? "0")
                        };
                        // The scheme name "Cookies" is used both for the sign-in and for the
                        // identity's authentication type, and the reader stays open until the
                        // cookie is issued.
                        await HttpContext.SignInAsync("Cookies", new ClaimsPrincipal(new ClaimsIdentity(claims, "Cookies")));
                    }
                }
            }
            return RedirectToPage("/Listado");
        }
    }
}
