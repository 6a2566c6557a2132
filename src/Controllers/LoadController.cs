/*
 * Handles login so that each user name stays active in only one session, using the
 * application-wide "Online" hashtable. The table is keyed by session ID, and each value is the
 * user name. The POST action locks application state and marks any other session already holding
 * this name with the marker string that MyAuthorize treats as a forced logout. It then records the
 * current session and redirects to the protected index.
 */
using System;
using System.Web;
using System.Web.Mvc;


namespace sign_load.Controllers
{
    public class LoadController : Controller
    {
        // GET: /Load/
        public ActionResult Load()
        {
            return View();
        }

        [ActionName("Load")]
        [HttpPost]
        public ActionResult Load1()
        {
            string username = Request.Form["username"].ToString();
            System.Web.HttpContext currentContext = System.Web.HttpContext.Current;
            currentContext.Application.Lock();
            System.Collections.Hashtable onlineList = (System.Collections.Hashtable)currentContext.Application["Online"];
            if (onlineList != null)
            {
                System.Collections.IDictionaryEnumerator myEnumerator = onlineList.GetEnumerator();
                string userId = string.Empty;
                while (myEnumerator.MoveNext())
                {
                    if (myEnumerator.Value != null && myEnumerator.Value.ToString().Equals(username))
                    {
                        userId = myEnumerator.Key.ToString();
                        // The break ends enumeration right after the table is written to, which a
                        // further MoveNext would reject.
                        onlineList[userId] = "XXXXXX";
                        break;
                    }
                }
            }
            else
            {
                onlineList = new System.Collections.Hashtable();
            }
            // This is written after the scan, so if this session's own entry was just marked, it
            // is restored to the user name.
            onlineList[Session.SessionID] = username;
            currentContext.Application["Online"] = onlineList;
            currentContext.Application.UnLock();
            return Redirect("~/Default1/Index");
        }

    }
}
