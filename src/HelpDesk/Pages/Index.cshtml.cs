/*
 * Empty Razor page model with no handlers or state, so requests just render the page's markup.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace Helpdesk.Pages
{
    public class IndexModel : PageModel
    {
    }
}
