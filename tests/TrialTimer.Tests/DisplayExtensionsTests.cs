/*
 * Checks the markup and JavaScript that DisplayTrialTime renders in each trial state. Each test
 * sets the static Trial settings after the TrialTest base has reset them. It then renders through
 * an HtmlHelper over an empty ViewContext and checks either the whole string or only the body of
 * the trailing script tag, which Script extracts. The cases cover a trial that is off, a running
 * countdown, the drill-down and remove-zero flags, browser-dependent setters, and the three ways
 * an ended trial sends the user on.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using Mvc.Trialer;
using Xunit;

namespace TrialTimer.Tests
{
    public class DisplayExtensionsTests : TrialTest
    {
        readonly HtmlHelper html = new HtmlHelper(new ViewContext(), new ViewDataContainer());

        /// <summary>
        /// Takes the body of a script tag that ends the output; when there is no such tag, the
        /// failed match yields an empty string.
        /// </summary>
        static string Script(string output)
        {
            return Regex.Match(output, "<script type=\"text/javascript\">(.*)</script>$").Groups[1].Value;
        }

        [Fact]
        public void TrialThatIsOffGivesOnlyTheEmptyElement()
        {
            // On is false by default, so only an empty span with a generated eight-hex-digit id is
            // expected, and no script.
            Assert.Matches("^<span id=\"[0-9a-f]{8}-trial\"></span>$", html.DisplayTrialTime().ToString());
        }

        [Fact]
        public void RunningTrialGivesTheCountdownElementAndItsScript()
        {
            Trial.On = true;
            Trial.EndDate = new DateTime(2100, 3, 5, 6, 7, 8);
            Trial.DisplayFormat = Trial.Format.Short;
            // The test expects the generated id on the wrapper rather than the "mine" passed in
            // the attributes, while the class is kept.
            var output = html.DisplayTrialTime("D/H", new { id = "mine", @class = "trial" }, true).ToString();

            // The \1 backreference requires every inner span to share the same eight-hex-digit
            // prefix.
            Assert.Matches("^<div class=\"trial\" id=\"[0-9a-f]{8}-trial\">Will expire in <span id=\"([0-9a-f]{8})-day\" class=\"days\">0</span>"
                + "<span id=\"\\1-day-sfx\" class=\"days-sfx\">d </span><span id=\"\\1-hr\" class=\"hours\">0</span>"
                + "<span id=\"\\1-hr-sfx\" class=\"hours-sfx\">h</span></div><script", output);
            // The format "D/H" asks only for days and hours, so no minute spans may appear.
            Assert.DoesNotContain("-min", output);
            // JavaScript months count from zero, so March 2100 (month 3) must appear as month 2 in
            // the script.
            Assert.Contains("ms=new Date(2100,2,5,6,7,8)-new Date();", Script(output));
        }

        [Fact]
        public void DrillDownAndRemoveZeroDeclareTheFlagsTheirScriptsCheck()
        {
            Trial.On = true;
            Trial.EndDate = DateTime.Now.AddDays(2);

            Trial.DrillDown = true;
            var drillDown = Script(html.DisplayTrialTime("D").ToString());
            Trial.DrillDown = false;
            Trial.RemoveZero = true;
            var removeZero = Script(html.DisplayTrialTime("D/H/M").ToString());

            // With drill-down on, the script is expected to call r on g, f and e in that order.
            Assert.Contains("r(g,x,y);r(f,x,y);r(e,x,y);", drillDown);
            foreach (var script in new[] { drillDown, removeZero })
            {
                // Collects each one-letter name tested as "&&x)" in the script; the next lines
                // require each of them to be declared as ",x=true".
                var flags = Regex.Matches(script, "&&([a-z])\\)").Cast<Match>().Select(m => m.Groups[1].Value).Distinct().ToList();
                Assert.NotEmpty(flags);
                Assert.All(flags, flag => Assert.Contains("," + flag + "=true", script));
            }
        }

        [Fact]
        public void OnlyIeAndChromeKeepTheInnerTextSetter()
        {
            Trial.On = true;
            Trial.EndDate = DateTime.Now.AddDays(2);
            var request = new FakeRequest();

            // The Firefox script must call p and never o; the chrome script must do the reverse.
            request.BrowserCaps.Name = "Firefox";
            var firefox = Script(html.DisplayTrialTime("D/H/M/S", request).ToString());
            Assert.Matches("\\bp\\([a-z],[a-z]\\)", firefox);
            Assert.DoesNotMatch("\\bo\\([a-z],[a-z]\\)", firefox);

            request.BrowserCaps.Name = "chrome";
            var chrome = Script(html.DisplayTrialTime("D/H/M/S", request).ToString());
            Assert.Matches("\\bo\\([a-z],[a-z]\\)", chrome);
            Assert.DoesNotMatch("\\bp\\([a-z],[a-z]\\)", chrome);
        }

        [Fact]
        public void EndedTrialGivesTheEmptyElementAndTheCustomScript()
        {
            Trial.On = true;
            Trial.EndDate = DateTime.Now.AddMinutes(-1);
            Trial.RedirectPage = "Expired.aspx";
            // With only RedirectPage set, the ended trial renders the empty span followed by a
            // script that loads that page.
            Assert.Matches("^<span id=\"[0-9a-f]{8}-trial\"></span><script type=\"text/javascript\">window.location='Expired.aspx';</script>$",
                html.DisplayTrialTime().ToString());

            // RedirectPage is still set here, so RedirectURL is expected to take precedence over
            // it.
            Trial.RedirectURL = "/Home/Expired";
            Assert.Equal("window.location='/Home/Expired';", Script(html.DisplayTrialTime().ToString()));

            // CustomJScript replaces the redirect script entirely, even though both redirect
            // settings are still set.
            Trial.CustomJScript = "alert('over');";
            Assert.Equal("alert('over');", Script(html.DisplayTrialTime().ToString()));
        }
    }
}
