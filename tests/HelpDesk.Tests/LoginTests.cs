/*
 * Tests the login flow end to end. A correct password reaches /Listado showing the user's nombre,
 * and a wrong or empty one re-renders the login page with its message and leaves no session. An
 * anonymous request to /Listado is redirected to /Login.
 */
using Microsoft.AspNetCore.Mvc.Testing;
using System.Net;

namespace HelpDesk.Tests
{
    public class LoginTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> _fabrica;

        public LoginTests(WebApplicationFactory<Program> fabrica)
        {
            _fabrica = fabrica;
        }

        [Fact]
        public async Task ConClaveCorrectaLlegaAlListadoConSuNombre()
        {
            string dni = await Ayuda.CrearUsuarioAsync(_fabrica, "Rosa Quispe");
            // Logs in with the default password 'secreta' that CrearUsuarioAsync stores for every
            // user.
            var cliente = await Ayuda.IniciarSesionAsync(_fabrica, dni);

            var listado = await cliente.GetAsync("/Listado");

            Assert.Equal(HttpStatusCode.OK, listado.StatusCode);
            Assert.Contains("Rosa Quispe", await listado.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ClaveIncorrectaOVaciaMuestraElMensajeSinIniciarSesion()
        {
            string dni = await Ayuda.CrearUsuarioAsync(_fabrica, "Jorge Huamán");
            // Redirects are not followed, so the final 302 can be observed.
            var cliente = _fabrica.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

            var incorrecta = await Ayuda.EnviarAsync(cliente, "/Login", new Dictionary<string, string> { ["Dni"] = dni, ["Clave"] = "otra" });
            // An empty Clave is rejected before any database query, hence the different message.
            var vacia = await Ayuda.EnviarAsync(cliente, "/Login", new Dictionary<string, string> { ["Dni"] = dni, ["Clave"] = "" });

            Assert.Contains("DNI o clave incorrectos.", await incorrecta.Content.ReadAsStringAsync());
            Assert.Contains("Ingrese su DNI y su clave.", await vacia.Content.ReadAsStringAsync());
            // Neither failed attempt signed the user in, so the protected page still redirects.
            Assert.Equal(HttpStatusCode.Redirect, (await cliente.GetAsync("/Listado")).StatusCode);
        }

        [Fact]
        public async Task ListadoSinSesionRedirigeALogin()
        {
            var cliente = _fabrica.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

            var respuesta = await cliente.GetAsync("/Listado");

            Assert.Equal(HttpStatusCode.Redirect, respuesta.StatusCode);
            Assert.Equal("/Login", respuesta.Headers.Location!.AbsolutePath);
        }
    }
}
