/*
 * Maps the signed-in name to a role through a fixed switch and allows the request when the
 * attribute's Roles contains that role. Otherwise it falls back to the standard AuthorizeAttribute
 * check.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace sign_load.Models {
    public class OverrideAuthorize : AuthorizeAttribute
    {
        protected override bool AuthorizeCore(System.Web.HttpContextBase httpContext)
        {
            string role = GetRole(httpContext.User.Identity.Name);

            // Roles is a string, so this is a substring test; for example, "bbb" maps to "Admin",
            // which passes with Roles "Admin,God".
            if (Roles.Contains(role))
                return true;
            else
                return base.AuthorizeCore(httpContext);
        }
        
        private string GetRole(string name)
        {
            switch (name)
            {
                case "aaa": return "User";                
                case "bbb": return "Admin";                
                case "ccc": return "God";
            }
            return "Fool";
        }
    }

}
