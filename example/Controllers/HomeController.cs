/*
 * Serves the Index view behind the Trial filter, and a plain-text Expired page that Global.asax
 * names as the redirect URL.
 */
using System.Web.Mvc;

namespace Example.Controllers
{
    public class HomeController : Controller
    {
        [Trial]
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult Expired()
        {
            return Content("The trial has ended.");
        }
    }
}
