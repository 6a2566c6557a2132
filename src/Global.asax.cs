/*
 * Configures the MVC application at start with a global error-handling filter and one default
 * route. That route sends bare requests to the Load action of LoadController. Session_End keeps
 * the shared "Online" table used by LoadController and MyAuthorize in step. It does this by
 * removing the ending session's entry while holding the application lock.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace sign_load
{
    // 注意: 有关启用 IIS6 或 IIS7 经典模式的说明，
    // 请访问 http://go.microsoft.com/?LinkId=9394801

    public class MvcApplication : System.Web.HttpApplication
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }

        public static void RegisterRoutes(RouteCollection routes)
        {
            // Keeps .axd handler requests out of MVC routing.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapRoute(
                "Default", // 路由名称
                "{controller}/{action}/{id}", // 带有参数的 URL
                new { controller = "Load", action = "Load", id = UrlParameter.Optional } // 参数默认值
            );

        }

        protected void Application_Start()
        {
            // Areas are registered before the default route so that their more specific routes are
            // matched first.
            AreaRegistration.RegisterAllAreas();
            RegisterGlobalFilters(GlobalFilters.Filters);
            RegisterRoutes(RouteTable.Routes);
        }

        protected void Session_Start(Object sender, EventArgs e)//当新的Session对象建立时触发
        {
        }

        protected void Session_End(Object sender, EventArgs e)//当Session对象失效时触发
        {
            // The lock is needed because LoadController and MyAuthorize read and write the same
            // table from request threads.
            Application.Lock();
            System.Collections.Hashtable onlineList = (System.Collections.Hashtable)Application["Online"];
            if (onlineList != null && onlineList[Session.SessionID] != null)  //在这里取得的Session.SessionID一定要与在global.asax中取得的一致         
            {
                onlineList.Remove(Session.SessionID);   //清除Session                                     
                Application["Online"] = onlineList;
            }
            Application.UnLock();
        }

    }
}
