/*
 * Runs TrialAttribute.OnActionExecuting directly against a FakeContext and checks where, if
 * anywhere, the response was redirected. The tests cover RedirectURL, a RedirectPage resolved
 * under the application path, no redirect while the trial is off or still running, and a replaced
 * RedirectProcess that receives the request and response.
 */
using System;
using System.Web.Mvc;
using Mvc.Trialer;
using Xunit;

namespace TrialTimer.Tests
{
    public class TrialAttributeTests : TrialTest
    {
        /// <summary>
        /// Creates a fresh context when none is given, runs the filter once, and returns the
        /// context so the test can read what the fake response recorded.
        /// </summary>
        static FakeContext Run(FakeContext context = null)
        {
            context = context ?? new FakeContext();
            new TrialAttribute().OnActionExecuting(new ActionExecutingContext { HttpContext = context });
            return context;
        }

        [Fact]
        public void EndedTrialRedirectsToRedirectUrl()
        {
            Trial.On = true;
            Trial.EndDate = DateTime.Now.AddMinutes(-1);
            Trial.RedirectURL = "/Home/Expired";
            var context = Run();
            Assert.Equal("/Home/Expired", context.FakeResponse.RedirectedTo);
            // The filter is expected to keep the current request and response on Trial.
            Assert.Same(context.FakeRequest, Trial.CurrentRequest);
            Assert.Same(context.FakeResponse, Trial.CurrentResponse);
        }

        [Fact]
        public void WithoutRedirectUrlItRedirectsToRedirectPageUnderTheApplication()
        {
            Trial.On = true;
            Trial.EndDate = DateTime.Now.AddMinutes(-1);
            Trial.RedirectPage = "Expired.aspx";
            var context = new FakeContext();
            context.FakeRequest.RequestUrl = new Uri("https://example.test:8443/shop/Home/Index");
            context.FakeRequest.AppPath = "/shop";
            Assert.Equal("https://example.test:8443/shop/Expired.aspx", Run(context).FakeResponse.RedirectedTo);
        }

        [Fact]
        public void TrialThatIsOffOrRunningDoesNotRedirect()
        {
            Trial.RedirectURL = "/Home/Expired";
            Trial.EndDate = DateTime.Now.AddMinutes(-1);
            // The date is already past but On is still false, so no redirect is expected.
            Assert.Null(Run().FakeResponse.RedirectedTo);

            Trial.On = true;
            Trial.EndDate = DateTime.Now.AddMinutes(1);
            Assert.Null(Run().FakeResponse.RedirectedTo);
        }

        [Fact]
        public void ReplacedRedirectProcessGetsTheRequestAndResponse()
        {
            object request = null, response = null;
            Trial.RedirectProcess = (req, res) => { request = req; response = res; };
            Trial.On = true;
            Trial.EndDate = DateTime.Now.AddMinutes(-1);
            var context = Run();
            Assert.Same(context.FakeRequest, request);
            Assert.Same(context.FakeResponse, response);
            // Once RedirectProcess is replaced, the default redirect must not run, so the fake
            // response records nothing.
            Assert.Null(context.FakeResponse.RedirectedTo);
        }
    }
}
