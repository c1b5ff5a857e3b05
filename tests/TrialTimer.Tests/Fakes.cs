/*
 * Provides the shared base class and the fakes these tests run against. TrialTest resets every
 * static Trial setting in its constructor, and xUnit builds a new instance for each test. The HTTP
 * fakes override the properties Trial's code is exercised through, each backed by a public field a
 * test can change. FakeResponse records a redirect instead of performing it.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Mvc.Trialer;
using Xunit;

// Trial's settings are static and shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrialTimer.Tests
{
    /// <summary>
    /// Puts every setting on Trial back to its default before each test.
    /// </summary>
    public abstract class TrialTest
    {
        /// <summary>
        /// Captured once, before any test can replace them, so that each constructor can put back
        /// the library's own delegates.
        /// </summary>
        static readonly Action defaultDateProcess = Trial.DateProcess;
        static readonly Action<object, object> defaultRedirectProcess = Trial.RedirectProcess;

        protected TrialTest()
        {
            Trial.On = false;
            // One minute ahead, so a test that only turns the trial on sees it running rather than
            // ended.
            Trial.EndDate = DateTime.Now.AddMinutes(1);
            Trial.UtcDates = false;
            Trial.TimeZone = "";
            Trial.RedirectURL = "";
            Trial.RedirectPage = "";
            Trial.CustomJScript = "";
            Trial.RunDateProcess = true;
            Trial.DateProcess = defaultDateProcess;
            Trial.RedirectProcess = defaultRedirectProcess;
            Trial.DisplayFormat = Trial.Format.Default;
            Trial.DrillDown = false;
            Trial.RemoveZero = false;
            Trial.DisplayPrefix = "Will expire in";
            Trial.InnerDivTags = false;
            Trial.SuffixDivTags = false;
        }
    }

    /// <summary>
    /// Reports whatever Name a test assigns as the browser name.
    /// </summary>
    class FakeBrowser : HttpBrowserCapabilitiesBase
    {
        public string Name = "";
        public override string Browser { get { return Name; } }
    }

    class FakeRequest : HttpRequestBase
    {
        public Uri RequestUrl = new Uri("http://localhost/Home/Index");
        public string AppPath = "/";
        public FakeBrowser BrowserCaps = new FakeBrowser();
        public override Uri Url { get { return RequestUrl; } }
        public override string ApplicationPath { get { return AppPath; } }
        public override HttpBrowserCapabilitiesBase Browser { get { return BrowserCaps; } }
    }

    class FakeResponse : HttpResponseBase
    {
        public string RedirectedTo;
        /// <summary>
        /// Stores the target instead of redirecting; RedirectedTo stays null if Redirect is never
        /// called.
        /// </summary>
        public override void Redirect(string url) { RedirectedTo = url; }
    }

    class FakeContext : HttpContextBase
    {
        public FakeRequest FakeRequest = new FakeRequest();
        public FakeResponse FakeResponse = new FakeResponse();
        public override HttpRequestBase Request { get { return FakeRequest; } }
        public override HttpResponseBase Response { get { return FakeResponse; } }
    }

    class ViewDataContainer : IViewDataContainer
    {
        /// <summary>
        /// Starts with an empty dictionary, so the HtmlHelper built in the tests has view data to
        /// read.
        /// </summary>
        public ViewDataDictionary ViewData { get; set; } = new ViewDataDictionary();
    }
}
