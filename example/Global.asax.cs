using System;
using System.Configuration;
using System.Globalization;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Mvc.Trialer;

namespace Example
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}", new { controller = "Home", action = "Index" });

            Trial.On = true;
            Trial.RedirectURL = "/Home/Expired";
            // The end date is kept in Web.config, as a site would keep it in a store.
            Trial.DateProcess = delegate
            {
                Trial.EndDate = DateTime.Parse(ConfigurationManager.AppSettings["TrialEndDate"], CultureInfo.InvariantCulture);
            };
        }
    }
}
