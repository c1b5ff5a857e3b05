/*
 * Before each filtered action runs, stores the request and response on the static Trial class and,
 * if the trial is on and has ended, passes them to Trial.RedirectProcess.
 */
using Mvc.Trialer;
using System.Web;
using System.Web.Mvc;

namespace System.Web.Mvc
{
    /// <summary>
    /// Provides an Attribute for using Trial as a filter.
    /// </summary>
    public class TrialAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            Trial.CurrentRequest = filterContext.HttpContext.Request;
            Trial.CurrentResponse = filterContext.HttpContext.Response;

            // Ended runs DateProcess when RunDateProcess is set, so checking On first skips that
            // work while the trial is off.
            if (Trial.On && Trial.Ended)
            {
                Trial.RedirectProcess(filterContext.HttpContext.Request, filterContext.HttpContext.Response);
            }
        }
    }


}
