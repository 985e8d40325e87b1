/*
 * Checks that the site root sends the browser to /Login through a script setting
 * window.location.href, so the test reads the page body rather than a redirect status.
 */
using Microsoft.AspNetCore.Mvc.Testing;

namespace HelpDesk.Tests
{
    public class InicioTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> _fabrica;

        public InicioTests(WebApplicationFactory<Program> fabrica)
        {
            _fabrica = fabrica;
        }

        [Fact]
        public async Task LaRaizEnviaAlNavegadorALogin()
        {
            string html = await _fabrica.CreateClient().GetStringAsync("/");
            Assert.Contains("window.location.href = \"/Login\"", html);
        }
    }
}
