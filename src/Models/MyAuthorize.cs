/*
 * Grants access from the application-wide "Online" table rather than from user identity. A request
 * passes only when its session ID is a key in the table and its value is not the marker that
 * LoadController writes for a displaced login. A marked session is removed and answered with a
 * script that alerts and navigates to /Load. A missing or empty table refuses every request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace sign_load.Models
{
    public class MyAuthorize : AuthorizeAttribute
    {
        protected override bool AuthorizeCore(System.Web.HttpContextBase httpContext)
        {
            System.Collections.Hashtable onlineList = (System.Collections.Hashtable)httpContext.Application["Online"];
            if (onlineList != null)
            {
                // The enumerator is created and walked under the lock, so LoadController cannot
                // change the table mid-scan.
                httpContext.Application.Lock();
                System.Collections.IDictionaryEnumerator myEnumerator = onlineList.GetEnumerator();
                if (onlineList.Count > 0)
                {
                    while (myEnumerator.MoveNext())
                    {
                        // This test does not depend on the current entry, so it is settled on the
                        // first pass. An unknown session returns false at once, and a known one
                        // makes the loop look for its own key.
                        if (onlineList.Contains(httpContext.Session.SessionID))
                        {
                            if (myEnumerator.Key != null && myEnumerator.Key.ToString().Equals(httpContext.Session.SessionID))
                            {
                                if (myEnumerator.Value != null && "XXXXXX".Equals(myEnumerator.Value.ToString()))
                                {
                                    // The entry is removed before returning, so a later request
                                    // from this session fails the Contains check instead of
                                    // getting the alert again.
                                    onlineList.Remove(httpContext.Session.SessionID);      //清除Session                                              
                                    httpContext.Application["Online"] = onlineList;
                                    httpContext.Application.UnLock();
                                    httpContext.Response.Write("<script>alert('你的帐号在别处登录，你被强迫下线！');location.href='/Load';</script>");
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            httpContext.Application.UnLock();
                            return false;
                        }
                    }
                    httpContext.Application.UnLock();
                    // Reached only after every entry was scanned without finding the marker under
                    // this session's key.
                    return true;
                }
                httpContext.Application.UnLock();
                return false;
            }
            return false;
        }
    }
}
