/*
 * Serves the 404 and 500 error views and sets the response status, so neither page is sent with
 * status 200.
 */
using RalviNix.Models;
using System.Web;
using System.Web.Mvc;

namespace RalviNix.Controllers
{
    public class ErrorController : Controller
    {
        public ActionResult Error404()
        {
            Response.StatusCode = 404;
            return View();
        }

        public ActionResult Error500()
        {
            Response.StatusCode = 500;
            return View();
        }
    }
}
