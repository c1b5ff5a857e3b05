using System;
using System.Linq;

namespace Mvc.Trialer
{
    using System.Web;

    /// <summary>
    /// Provides the Trial Timer functionality
    /// </summary>
    public static class Trial
    {
        /// <summary>
        /// Format of the Countdown displayed.
        /// </summary>
        public enum Format
        {
            Default = 0, Short, Colon, None, ShortColon, ShortUpper, ShortUpperColon
        }

        static bool trialOn = false;
        /// <summary>
        /// The default end date is one minute after the type is first used, measured in UTC.
        /// </summary>
        static DateTime trialEndDate = DateTime.UtcNow.AddMinutes(1);
        static string url = "";
        static string page = "";
        static string prefix = "Will expire in";
        static Format displayFormat = Format.Default;
        static bool runDateProcess = true;
        static bool divinnertag = false;
        static bool divsuffixtag = false;
        static string javascript = "";
        static bool removeZero = false;
        static bool drillDown = false;

        static bool utcDates = false;
        static string timeZoneId = string.Empty;

        static string errorMessage = string.Empty;

        /// <summary>
        /// Gets the Error Message from any TimeZoneExceptions (if
        /// the Application has misconfigured the TimeZone).
        /// </summary>
        public static string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
        }

        /// <summary>
        /// Gets or sets whether the Trial is Active.
        /// </summary>
        public static bool On
        {
            get { return trialOn; }
            set { trialOn = value; }
        }

        /// <summary>
        /// Gets or sets the Trial End date.
        /// </summary>
        public static DateTime EndDate
        {
            get { return trialEndDate; }
            set { trialEndDate = value; }
        }

        /// <summary>
        /// Gets or sets the URL to redirect to when the trial ends.
        /// </summary>
        public static string RedirectURL
        {
            get { return url; }
            set { url = value; }
        }

        /// <summary>
        /// Gets or sets the Page (like Expired.aspx) to redirect to when the trial ends (when RedirectUrl not defined).
        /// </summary>
        public static string RedirectPage
        {
            get { return page; }
            set { page = value; }
        }

        /// <summary>
        /// Gets or sets the Javascript to be used instead of the defined redirect.
        /// 
        /// <remarks>This only comes into affect when using the Trial Tag Helpers (Jade/Razor)</remarks>
        /// <example>the default would be 
        /// 
        ///     window.location='{RedirectUrl}'
        ///     
        /// Alternatives Include:
        /// 
        /// alert('Your trial has ended. Please buy this product to use it.');
        /// 
        ///     if (confirm('This product trial has ended even if you disconnect from your company network. 
        ///                     \nDo you wish to upgrade?')){window.location='{RedirectUrl}';}
        /// </example>
        /// </summary>
        public static string CustomJScript
        {
            get
            {
                // When no custom script is set, it falls back to a redirect script that prefers
                // RedirectURL over RedirectPage. The chosen value is inserted unescaped into a
                // single-quoted string.
                return javascript == "" ?
                string.Format("window.location='{0}';",
                (url == ""?page:url)) : javascript;
            }
            set
            {
                javascript = value;
            }
        }

        /// <summary>
        /// Gets or sets an option to Remove the Zero's from the start of the countdown timer
        /// </summary>
        public static bool RemoveZero
        {
            get { return removeZero; }
            set { removeZero = value; }
        }
        /// <summary>
        /// Displays the Timer as DD:HH:MM
        /// </summary>
        public static bool DrillDown
        {
            get { return drillDown; }
            set { drillDown = value; }
        }

        /// <summary>
        /// Gets or sets the prefix to the counter message. i.e. "Will Expire In".
        /// </summary>
        public static string DisplayPrefix
        {
            get { return prefix; }
            set { prefix = value; }
        }

        /// <summary>
        /// Gets or sets the Format of the Countdown display.
        /// </summary>
        public static Format DisplayFormat
        {
            get { return displayFormat; }
            set { displayFormat = value; }
        }

        /// <summary>
        /// Gets or sets whether to Run the DateProcess Action to get the EndDate for
        /// the Trial from the datastore. Default = true (will run it).
        /// </summary>
        public static bool RunDateProcess
        {
            get { return runDateProcess; }
            set { runDateProcess = value; }
        }

        /// <summary>
        /// Gets or sets whether to include Div Tags around the inner data (Inner text/values to the Timer).
        /// </summary>
        public static bool InnerDivTags
        {
            get { return divinnertag; }
            set { divinnertag = value; }
        }

        /// <summary>
        /// Gets or sets whether to include Div Tags around the Suffix (final parts of the Countdown).
        /// </summary>
        public static bool SuffixDivTags
        {
            get { return divsuffixtag; }
            set { divsuffixtag = value; }
        }

        /// <summary>
        /// Gets or sets whether to use the UTC timezone for Trials. Defaults false if not set.
        /// </summary>
        public static bool UtcDates
        {
            get { return utcDates; }
            set { utcDates = value; }
        }

        /// <summary>
        /// Gets or Sets the current TimeZone. Uses DateTime.Now as default.
        /// </summary>
        public static string TimeZone
        {
            get { return timeZoneId; }
            set { timeZoneId = value; }
        }

        /// <summary>
        /// A Date Process to Run on launching the Trial (to get the enddate for Trial).
        /// </summary>
        public static Action DateProcess;

        /// <summary>
        /// A Process to Run when the trial ends.
        /// </summary>
        public static Action<object, object> RedirectProcess;

        /// <summary>
        /// These are static fields shared by all requests, so they hold whichever request set them
        /// last.
        /// </summary>
        private static System.Web.HttpRequestBase m_serverRequestproperty;
        private static System.Web.HttpResponseBase m_serverResponseproperty;

        public static System.Web.HttpRequestBase CurrentRequest
        {
            get => m_serverRequestproperty;
            set => m_serverRequestproperty = value;
        }
        public static System.Web.HttpResponseBase CurrentResponse
        {
            get => m_serverResponseproperty;
            set => m_serverResponseproperty = value;
        }

        /// <summary>
        /// Gets whether the Trial has Ended
        /// </summary>
        public static bool Ended
        {
            get
            {
                // DateProcess runs on every read of Ended, before the comparison, so a replacement
                // can reload EndDate from a store. It must never be null while RunDateProcess is
                // true.
                if (runDateProcess) DateProcess();
                if (utcDates)
                {
                    // In UTC mode EndDate is read as a UTC time and its Kind is not examined. The
                    // comparison is strict, so the trial is still open at exactly EndDate.
                    if (DateTime.UtcNow > trialEndDate)
                    {
                        return true;
                    }

                    return false;
                }
                else
                {
                    // A null or empty TimeZone skips the lookup and compares against server local
                    // time.
                    if (timeZoneId != null && timeZoneId != "" && timeZoneId != string.Empty)
                    {
                        try
                        {
                            TimeZoneInfo info = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
                            // The current UTC time is shifted into the configured zone, and
                            // EndDate is read as a wall-clock time in that zone. For example, with
                            // an EndDate of 10:00 in a zone at UTC+2, the trial ends at 08:00 UTC.
                            var utc = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, info);

                            if (utc > trialEndDate)
                            {
                                return true;
                            }

                            return false;
                        }
                        catch (TimeZoneNotFoundException tzex)
                        {
                            errorMessage = tzex.Message;

                            if (DateTime.Now > trialEndDate)
                            {
                                return true;
                            }

                            return false;
                        }
                    }
                    else
                    {
                        if (DateTime.Now > trialEndDate)
                        {
                            return true;
                        }

                        return false;
                    }
                }
            }
        }

        static void ExecuteRedirect(HttpRequestBase request, HttpResponseBase response)
        {
            if (RedirectURL == "")
            {
                response.Redirect(
                    string.Format("{0}://{1}{2}/{3}",
                    request.Url.Scheme,
                    request.Url.Authority,
                    request.ApplicationPath.TrimEnd('/'),
                    RedirectPage));
            }
            else
            {
                response.Redirect(RedirectURL);
            }
        }

        static Trial()
        {
            CurrentRequest = null;
            CurrentResponse = null;
            // The default DateProcess writes the current end date back unchanged. It only exists
            // so that Ended can call it without a null check.
            DateProcess = delegate
            {
                EndDate = trialEndDate;
            };

            // The default RedirectProcess casts its arguments to HttpRequestBase and
            // HttpResponseBase. Passing any other type throws InvalidCastException.
            RedirectProcess = delegate(object request, object response)
            {
                ExecuteRedirect((System.Web.HttpRequestBase)request, (System.Web.HttpResponseBase)response);
            };
        }
    }

}
