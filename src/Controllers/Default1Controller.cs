/*
 * Serves the pages guarded by MyAuthorize, which admits only sessions listed in the application's
 * online table.
 */
using System;
using System.Web;
using System.Web.Mvc;
using sign_load.Models;

namespace sign_load.Controllers
{
    [MyAuthorize]
    public class Default1Controller : Controller
    {
        // GET: /Default1/

        public ActionResult Index()
        {
            return View();
        }

        public ActionResult DoTest()
        {
            return RedirectToAction("Index");
        }

        public ActionResult LognOut()
        {
            // Abandoning the session lets Session_End, under in-process session state, drop this
            // session from the online table.
            this.Session.Abandon();
            return Redirect("~/Load/Load");
        }

    }
}
