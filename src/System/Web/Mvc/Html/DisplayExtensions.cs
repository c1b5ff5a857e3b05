/*
 * Renders a trial countdown as an ASP.NET MVC HTML helper: an outer span or div with one element
 * per time unit and one per unit suffix, followed by an inline script that works out the time left
 * to Trial.EndDate in the browser and counts it down once a second. Every public overload forwards
 * to BuildTimeTag, which reads the global Trial settings to pick the suffix words, the units
 * shown, drill-down and zero-hiding behaviour and what script runs at zero. The markup always
 * comes before the script, because the script looks its elements up by id as soon as it runs. When
 * the trial has ended only Trial.CustomJScript is emitted, and when Trial.On is false only the
 * empty outer element is returned.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using Mvc.Trialer;

namespace System.Web.Mvc.Html
{
   /// <summary>
   /// Stateless helper class; all behaviour beyond the chosen overload comes from the static Trial
   /// settings read inside BuildTimeTag at render time.
   /// </summary>
   public static class DisplayExtensions
   {
      /// <summary>
      /// Displays the trial time with the default 'days, hours, minutes, seconds' format.
      /// </summary>
      public static MvcHtmlString DisplayTrialTime(this HtmlHelper html, System.Web.HttpRequestBase request = null)
      {
         // Each overload wraps the result in MvcHtmlString so Razor writes the markup and script
         // as HTML rather than encoding them; a new set of ids is generated per call, so one page
         // can hold several countdowns.
         return MvcHtmlString.Create(BuildTimeTag(null, null, false, request));
      }

      /// <summary>
      /// Displays the trial time using one of the pre-defined date formats. Current options are:
      /// D, D/H, D/H/M, D/H/M/S, H, H/M, H/M/S, M, M/S, S
      /// </summary>
      /// <param name="format">The pre-defined format to use when displaying the time. Current options are D, D/H, D/H/M, D/H/M/S, H, H/M, H/M/S, M, M/S, S.</param>
      public static MvcHtmlString DisplayTrialTime(this HtmlHelper html, string format, System.Web.HttpRequestBase request = null)
      {
         // A string argument binds to this overload rather than to the object htmlAttributes one,
         // because string is the more specific parameter type, so a lone string is always read as
         // a format.
         return MvcHtmlString.Create(BuildTimeTag(format, null, false, request));
      }

      /// <summary>
      /// Displays the trial time with the default 'days, hours, minutes, seconds' format and allows you to add any html character as an attribute. 
      /// Example: new { Style="Color:red", @class="cssClass" }
      /// </summary>
      public static MvcHtmlString DisplayTrialTime(this HtmlHelper html, object htmlAttributes, System.Web.HttpRequestBase request = null)
      {
         // An anonymous object passed here becomes attributes of the outer element; the element id
         // is set before these are merged.
         return MvcHtmlString.Create(BuildTimeTag(null, htmlAttributes, false, request));
      }

      /// <summary>
      /// Displays the trial time with the default 'days, hours, minutes, seconds' format and wraps it in a &lt;div&gt; tag if you pass true.
      /// </summary>
      /// <param name="divTag">Should a &lt;div&gt; tag be used instead of the default &lt;span&gt; tag?</param>
      public static MvcHtmlString DisplayTrialTime(this HtmlHelper html, bool divTag, System.Web.HttpRequestBase request = null)
      {
         // Only the outer wrapper changes to a div here; the inner unit and suffix tags are chosen
         // separately by Trial.InnerDivTags and Trial.SuffixDivTags.
         return MvcHtmlString.Create(BuildTimeTag(null, null, divTag, request));
      }

      /// <summary>
      /// Displays the trial time using one of the pre-defined date formats and allows you to add any html character as an attribute.
      /// </summary>
      /// <param name="format">The pre-defined format to use when displaying the time. Current options are D, D/H, D/H/M, D/H/M/S, H, H/M, H/M/S, M, M/S, S.</param>
      public static MvcHtmlString DisplayTrialTime(this HtmlHelper html, string format, object htmlAttributes, System.Web.HttpRequestBase request = null)
      {
         return MvcHtmlString.Create(BuildTimeTag(format, htmlAttributes, false, request));
      }

      /// <summary>
      /// Displays the trial time using one of the pre-defined date formats and passing true will wrap the html output in a &lt;div&gt;... tag.
      /// </summary>
      /// <param name="format">The pre-defined format to use when displaying the time. Current options are D, D/H, D/H/M, D/H/M/S, H, H/M, H/M/S, M, M/S, S.</param>
      /// <param name="divTag">Should a &lt;div&gt; tag be used instead of the default &lt;span&gt; tag?</param>
      public static MvcHtmlString DisplayTrialTime(this HtmlHelper html, string format, bool divTag, System.Web.HttpRequestBase request = null)
      {
         return MvcHtmlString.Create(BuildTimeTag(format, null, divTag, request));
      }

      /// <summary>
      /// Displays the trial time with the default 'days, hours, minutes, seconds' format, can wrap it in a &lt;div&gt;.. tag and allows you to add any html character as an attribute. 
      /// </summary>
      /// <param name="divTag">Should a &lt;div&gt; tag be used instead of the default &lt;span&gt; tag?</param>
      public static MvcHtmlString DisplayTrialTime(this HtmlHelper html, object htmlAttributes, bool divTag, System.Web.HttpRequestBase request = null)
      {
         return MvcHtmlString.Create(BuildTimeTag(null, htmlAttributes, divTag, request));
      }

      /// <summary>
      /// Can wrap the trial time in a &lt;div&gt;.. tag, allows you to add any html character as an attribute and uses the pre-defined format 
      /// as opposed to the default 'days, hours, minutes, seconds' format.
      /// </summary>
      public static MvcHtmlString DisplayTrialTime(this HtmlHelper html, string format, object htmlAttributes, bool divTag, System.Web.HttpRequestBase request = null)
      {
         return MvcHtmlString.Create(BuildTimeTag(format, htmlAttributes, divTag, request));
      }

      /// <summary>
      /// Builds the whole output in three stages: fixed ids from one GUID, a switch on format that
      /// fills markup and JavaScript fragments for the chosen units, then assembly of one script
      /// that defines a filler function, a ticking function and calls both. The returned string is
      /// the rendered outer element followed by that script.
      /// </summary>
      private static string BuildTimeTag(string format = null, object htmlAttributes = null, bool divTag = false, System.Web.HttpRequestBase request = null)
      {

         // The divTag flag only affects this outer element.
         var tag = new TagBuilder(divTag ? "div" : "span");
         // The "N" format gives 32 hex digits with no hyphens, so it splits into exactly four
         // 8-character slices.
         var guid = Guid.NewGuid().ToString("N");
         // Used only for the outer element id, as "<trialId>-trial".
         var trialId = guid.Substring(0, 8);
         // Prefix for every unit and suffix element id, for example "<unitId>-day" and
         // "<unitId>-day-sfx". The script looks these ids up by name, so markup and script must
         // use the same prefix.
         var unitId = guid.Substring(8, 8);
         // Names the per-tag ticking function "mt<timerId>".
         var timerId = guid.Substring(16, 8);
         // Names the per-tag global state object "dt<stateId>" and its filler function
         // "dd<stateId>". These land in global script scope, so they must differ for each call.
         var stateId = guid.Substring(24, 8);

         // The id is set first; TagBuilder.MergeAttributes does not replace existing keys by
         // default, so an id inside htmlAttributes does not override this one, which the script
         // depends on.
         tag.MergeAttribute("id", string.Format("{0}-trial", trialId));
      
         // AnonymousObjectToHtmlAttributes turns underscores in property names into hyphens, so
         // data_x becomes data-x.
         if (htmlAttributes != null)
            tag.MergeAttributes(HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes));

         // Holds only the script part; the outer element is inserted in front of it at the end,
         // and it stays empty when Trial.On is false.
         var sb = new StringBuilder();

         if (Trial.On)
         {
            // While the trial is running a full countdown script is built; once Trial.Ended is
            // true the else branch emits only the custom script.
            if (!Trial.Ended)
            {
               // Default long suffixes; the suffix of the last visible unit is later trimmed of
               // trailing commas, colons and spaces so the text does not end with a separator.
               var ss_day = " days, ";
               var ss_hr = " hours, ";
               var ss_min = " minutes, ";
               var ss_sec = " seconds";

               // Any DisplayFormat value not listed below keeps the long default words.
               switch (Trial.DisplayFormat)
               {
                  case Trial.Format.Short:
                     ss_day = "d ";
                     ss_hr = "h ";
                     ss_min = "m ";
                     ss_sec = "s";
                     break;
                  // The script writes plain numbers without zero padding, so 1 day 2 hours 3
                  // minutes 4 seconds shows as 1:2:3:4 in this format.
                  case Trial.Format.Colon:
                     ss_day = ":";
                     ss_hr = ":";
                     ss_min = ":";
                     ss_sec = "";
                     break;
                  // Units are only separated by single spaces, for example 1 2 3 4.
                  case Trial.Format.None:
                     ss_day = " ";
                     ss_hr = " ";
                     ss_min = " ";
                     ss_sec = "";
                     break;
                  case Trial.Format.ShortColon:
                     ss_day = "d:";
                     ss_hr = "h:";
                     ss_min = "m:";
                     ss_sec = "s";
                     break;
                  case Trial.Format.ShortUpper:
                     ss_day = "D ";
                     ss_hr = "H ";
                     ss_min = "M ";
                     ss_sec = "S";
                     break;
                  case Trial.Format.ShortUpperColon:
                     ss_day = "D:";
                     ss_hr = "H:";
                     ss_min = "M:";
                     ss_sec = "S";
                     break;
               }

               // Chooses which DOM text property the script writes: true means innerText, false
               // means textContent. It only matters when a request is given; without one both are
               // written.
               var useInnerText = true;

               if(request != null)
               {
                  // The browser name is compared upper-cased, so only names equal to IE or CHROME
                  // keep innerText; every other browser gets textContent.
                  if (request.Browser.Browser.ToUpper() != "IE" && request.Browser.Browser.ToUpper() != "CHROME")
                     useInnerText = false;
               }

               // Only year, month, day, hour, minute and second of this value reach the script;
               // any fraction of a second is dropped.
               var dt = Trial.EndDate;

               // Unit value elements use startDiv and suffix elements use endDiv; both default to
               // span.
               var startDiv = Trial.InnerDivTags ? "div" : "span";
               var endDiv = Trial.SuffixDivTags ? "div" : "span";

               // Default layout used when format is null or unrecognised: prefix, a space, then
               // four value/suffix pairs. The zeros are placeholders that the script overwrites
               // when it first runs.
               tag.InnerHtml = string.Format("{0} <{10} id=\"{1}-day\" class=\"days\">{2}</{10}><{11} id=\"{1}-day-sfx\" class=\"days-sfx\">{6}</{11}><{10} id=\"{1}-hr\" class=\"hours\">{3}</{10}><{11} id=\"{1}-hr-sfx\" class=\"hours-sfx\">{7}</{11}><{10} id=\"{1}-min\" class=\"minutes\">{4}</{10}><{11} id=\"{1}-min-sfx\" class=\"minutes-sfx\">{8}</{11}><{10} id=\"{1}-sec\" class=\"seconds\">{5}</{10}><{11} id=\"{1}-sec-sfx\" class=\"seconds-sfx\">{9}</{11}>",
                       Trial.DisplayPrefix, unitId, 0, 0, 0, 0, ss_day, ss_hr, ss_min, ss_sec, startDiv, endDiv);

               // Text appended to the ticking function's var list: b, e, f and g hold the ids of
               // the day, hour, minute and second value elements. Each format narrows this to the
               // ids its markup contains, because getElementById returns null for a missing id and
               // the script would throw on it.
               var eachItem = string.Format(",b=\"{0}-day\",e=\"{0}-hr\",f=\"{0}-min\",g=\"{0}-sec\"", unitId);
               // Fragment run on every tick after the decrement. o writes innerText and p writes
               // textContent; with no request both are called so the text is set whichever
               // property the browser supports.
               var jsHideOnZero = @"o(g,s);o(f,m);o(e,h);o(b,d);p(g,s);p(f,m);p(e,h);p(b,d);";
               // Fragment run once when the ticking function starts, so the real values replace
               // the placeholder zeros immediately instead of after the first second.
               var jsWriteOnZero = @"o(g,s);o(f,m);o(e,h);o(b,d);p(g,s);p(f,m);p(e,h);p(b,d);";
               // Drill-down formats set this to hide the smaller units at start; it is only
               // appended when Trial.DrillDown is on.
               var jsInitItem = "";
               // Splits the millisecond difference into whole units. For 90061000 ms: 90061 s,
               // s=90061%60=1, m=floor(1501.02%60)=1, h=floor(25.02%24)=1, d=floor(1.04)=1, giving
               // 1d 1h 1m 1s.
               var jsSplitTime = "ms=ms/1000;dt.s=fl(ms%60);dt.m=fl((ms/60)%60);dt.h=fl(((ms/60)/60)%24);dt.d=fl(((ms/60)/60)/24);";
               // Collects RemoveZero checks for the chosen format; appended after jsHideOnZero
               // inside each tick.
               var customRemoveScript = new StringBuilder();
               // Hides the day suffix and the day value via r, then clears q so the style change
               // happens only once; q, u and w are declared through zeroFlags.
               var jsZeroDay = @"r(b+""-sfx"",x,y);r(b,x,y);q=false;";
               var jsZeroHour = @"r(e+""-sfx"",x,y);r(e,x,y);u=false;";
               var jsZeroMinute = @"r(f+""-sfx"",x,y);r(f,x,y);w=false;";
               // Declarations of the q, u and w flags that customRemoveScript tests; empty unless
               // a format with RemoveZero handling sets it.
               var zeroFlags = "";

               // With a known browser only one setter is emitted instead of both.
               if (request != null)
                  jsHideOnZero = useInnerText ? @"o(g,s);o(f,m);o(e,h);o(b,d);" : @"p(g,s);p(f,m);p(e,h);p(b,d);";

               // A null format keeps the default four-unit layout and script set above.
               if (format != null)
               {
                  // The format match is case-insensitive through ToUpper; an unknown value matches
                  // no case and the defaults stay.
                  switch (format.ToUpper())
                  {
                     case "D":
                        // In drill-down mode all four units are rendered but only the largest
                        // non-zero one is shown, and the display moves to smaller units as larger
                        // ones run out.
                        if (Trial.DrillDown)
                        {
                           // Sets style to the hiding value y on seconds, minutes and hours and
                           // their suffixes, so only days are visible at start.
                           jsInitItem = "r(g,x,y);r(f,x,y);r(e,x,y);r(g+\"-sfx\",x,y);r(f+\"-sfx\",x,y);r(e+\"-sfx\",x,y);";
                           // All four suffixes are trimmed because only one unit is visible at a
                           // time, so no separator should trail it.
                           tag.InnerHtml = string.Format("{0} <{10} id=\"{1}-day\" class=\"days\">{2}</{10}><{11} id=\"{1}-day-sfx\" class=\"days-sfx\">{6}</{11}><{10} id=\"{1}-hr\" class=\"hours\">{3}</{10}><{11} id=\"{1}-hr-sfx\" class=\"hours-sfx\">{7}</{11}><{10} id=\"{1}-min\" class=\"minutes\">{4}</{10}><{11} id=\"{1}-min-sfx\" class=\"minutes-sfx\">{8}</{11}><{10} id=\"{1}-sec\" class=\"seconds\">{5}</{10}><{11} id=\"{1}-sec-sfx\" class=\"seconds-sfx\">{9}</{11}>",
                              Trial.DisplayPrefix, unitId, 0, 0, 0, 0, ss_day.TrimEnd(new char[] { ',', ':', ' ' }), ss_hr.TrimEnd(new char[] { ',', ':', ' ' }), ss_min.TrimEnd(new char[] { ',', ':', ' ' }), ss_sec.TrimEnd(new char[] { ',', ':', ' ' }),
                              startDiv,
                                    endDiv);

                           if (request != null)
                           {
                              // Checked from smallest remaining unit upward on each tick. Example
                              // at 0d 0h 5m 10s: the k branch hides day and hour and shows minutes
                              // by clearing their style; when minutes reach 0 the j branch shows
                              // only seconds. j, k and l are cleared as steps run so each switch
                              // happens once.
                              jsHideOnZero = useInnerText
                                 ? @"o(g,s);o(f,m);o(e,h);o(b,d);if(d<=0&&h<=0&&m<=0&&j){r(b,x,y);r(e,x,y);r(f,x,y);r(b+""-sfx"",x,y);r(e+""-sfx"",x,y);r(f+""-sfx"",x,y);r(g,x,"""");r(g+""-sfx"",x,"""");j=false;k=false;l=false;}else if(d<=0&&h<=0&&k){r(b,x,y);r(e,x,y);r(b+""-sfx"",x,y);r(e+""-sfx"",x,y);r(f,x,"""");r(f+""-sfx"",x,"""");k=false;l=false;}else if(d<=0&&l){r(b,x,y);r(b+""-sfx"",x,y);r(e,x,"""");r(e+""-sfx"",x,"""");l=false;};"
                                 : @"p(g,s);p(f,m);p(e,h);p(b,d);if(d<=0&&h<=0&&m<=0&&j){r(b,x,y);r(e,x,y);r(f,x,y);r(b+""-sfx"",x,y);r(e+""-sfx"",x,y);r(f+""-sfx"",x,y);r(g,x,"""");r(g+""-sfx"",x,"""");j=false;k=false;l=false;}else if(d<=0&&h<=0&&k){r(b,x,y);r(e,x,y);r(b+""-sfx"",x,y);r(e+""-sfx"",x,y);r(f,x,"""");r(f+""-sfx"",x,"""");k=false;l=false;}else if(d<=0&&l){r(b,x,y);r(b+""-sfx"",x,y);r(e,x,"""");r(e+""-sfx"",x,"""");l=false;};";
                              
                              // The first write at start only sets values; visibility changes are
                              // left to the per-tick checks, so the first switch happens one
                              // second after the script runs.
                              jsWriteOnZero =
                                 useInnerText
                                 ? @"o(g,s);o(f,m);o(e,h);o(b,d);"
                                 : @"p(g,s);p(f,m);p(e,h);p(b,d);";
                           }
                           else
                           {
                              // Without a request both text setters run before the same drill-down
                              // chain.
                              jsHideOnZero = @"o(g,s);o(f,m);o(e,h);o(b,d);p(g,s);p(f,m);p(e,h);p(b,d);if(d<=0&&h<=0&&m<=0&&j){r(b,x,y);r(e,x,y);r(f,x,y);r(b+""-sfx"",x,y);r(e+""-sfx"",x,y);r(f+""-sfx"",x,y);r(g,x,"""");r(g+""-sfx"",x,"""");j=false;k=false;l=false;}else if(d<=0&&h<=0&&k){r(b,x,y);r(e,x,y);r(b+""-sfx"",x,y);r(e+""-sfx"",x,y);r(f,x,"""");r(f+""-sfx"",x,"""");k=false;l=false;}else if(d<=0&&l){r(b,x,y);r(b+""-sfx"",x,y);r(e,x,"""");r(e+""-sfx"",x,"""");l=false;};";
                              jsWriteOnZero = @"o(g,s);o(f,m);o(e,h);o(b,d);p(g,s);p(f,m);p(e,h);p(b,d);";
                           }

                           // Adds the j, k and l step flags, all starting true, to the ids the
                           // drill-down chain uses.
                           eachItem = string.Format(",b=\"{0}-day\",e=\"{0}-hr\",f=\"{0}-min\",g=\"{0}-sec\",j=true,k=true,l=true", unitId);
                        }
                        else
                        {
                           // Days only: the default split keeps leftover hours in h but they are
                           // never shown, so less than a full day displays as 0.
                           tag.InnerHtml = string.Format("{0} <{4} id=\"{1}-day\" class=\"days\">{2}</{4}><{5} id=\"{1}-day-sfx\" class=\"days-sfx\">{3}</{5}>",
                           Trial.DisplayPrefix, unitId, 0, ss_day.TrimEnd(new char[] { ',', ':', ' ' }),
                        startDiv,
                              endDiv);

                           if (request != null)
                           {
                              jsHideOnZero = useInnerText
                                                ? @"o(b,d);"
                                                : @"p(b,d);";

                              jsWriteOnZero = useInnerText
                                                ? @"o(b,d);"
                                                : @"p(b,d);"; 
                           }
                           else
                           {
                              // Without a request both the innerText and the textContent setter
                              // run for the day element.
                              jsHideOnZero = @"o(b,d);p(b,d);";
                              jsWriteOnZero = @"o(b,d);p(b,d);";
                           }

                           // Only b is declared, matching the single day element in this markup.
                           eachItem = string.Format(",b=\"{0}-day\"", unitId);
                        }
                        break;
                     case "D/H":
                        // Day and hour are shown together; when both reach 0 the display moves to
                        // minutes alone, then seconds alone.
                        if (Trial.DrillDown)
                        {
                           // Hides seconds and minutes with their suffixes at start; day and hour
                           // stay visible.
                           jsInitItem = "r(g,x,y);r(f,x,y);r(g+\"-sfx\",x,y);r(f+\"-sfx\",x,y);";

                           // The day suffix keeps its separator because hours follow it; hour,
                           // minute and second suffixes are trimmed since each of those ends the
                           // visible text at some point.
                           tag.InnerHtml = string.Format("{0} <{10} id=\"{1}-day\" class=\"days\">{2}</{10}><{11} id=\"{1}-day-sfx\" class=\"days-sfx\">{6}</{11}><{10} id=\"{1}-hr\" class=\"hours\">{3}</{10}><{11} id=\"{1}-hr-sfx\" class=\"hours-sfx\">{7}</{11}><{10} id=\"{1}-min\" class=\"minutes\">{4}</{10}><{11} id=\"{1}-min-sfx\" class=\"minutes-sfx\">{8}</{11}><{10} id=\"{1}-sec\" class=\"seconds\">{5}</{10}><{11} id=\"{1}-sec-sfx\" class=\"seconds-sfx\">{9}</{11}>",
                              Trial.DisplayPrefix, unitId, 0, 0, 0, 0, ss_day, ss_hr.TrimEnd(new char[] { ',', ':', ' ' }), ss_min.TrimEnd(new char[] { ',', ':', ' ' }), ss_sec.TrimEnd(new char[] { ',', ':', ' ' }),
                              startDiv,
                                    endDiv);

                           if (request != null)
                           {
                              // There is no l step here, so the day stays visible while hours
                              // remain even after days reach 0.
                              jsHideOnZero = useInnerText
                                 ? @"o(g,s);o(f,m);o(e,h);o(b,d);if(d<=0&&h<=0&&m<=0&&j){r(b,x,y);r(e,x,y);r(f,x,y);r(b+""-sfx"",x,y);r(e+""-sfx"",x,y);r(f+""-sfx"",x,y);r(g,x,"""");r(g+""-sfx"",x,"""");j=false;k=false;}else if(d<=0&&h<=0&&k){r(b,x,y);r(e,x,y);r(b+""-sfx"",x,y);r(e+""-sfx"",x,y);r(f,x,"""");r(f+""-sfx"",x,"""");k=false;};"
                                 : @"p(g,s);p(f,m);p(e,h);p(b,d);if(d<=0&&h<=0&&m<=0&&j){r(b,x,y);r(e,x,y);r(f,x,y);r(b+""-sfx"",x,y);r(e+""-sfx"",x,y);r(f+""-sfx"",x,y);r(g,x,"""");r(g+""-sfx"",x,"""");j=false;k=false;}else if(d<=0&&h<=0&&k){r(b,x,y);r(e,x,y);r(b+""-sfx"",x,y);r(e+""-sfx"",x,y);r(f,x,"""");r(f+""-sfx"",x,"""");k=false;};";

                              jsWriteOnZero = useInnerText
                                 ? @"o(g,s);o(f,m);o(e,h);o(b,d);"
                                 : @"p(g,s);p(f,m);p(e,h);p(b,d);";
                           }
                           else
                           {
                              jsHideOnZero = @"o(g,s);o(f,m);o(e,h);o(b,d);p(g,s);p(f,m);p(e,h);p(b,d);if(d<=0&&h<=0&&m<=0&&j){r(b,x,y);r(e,x,y);r(f,x,y);r(b+""-sfx"",x,y);r(e+""-sfx"",x,y);r(f+""-sfx"",x,y);r(g,x,"""");r(g+""-sfx"",x,"""");j=false;k=false;}else if(d<=0&&h<=0&&k){r(b,x,y);r(e,x,y);r(b+""-sfx"",x,y);r(e+""-sfx"",x,y);r(f,x,"""");r(f+""-sfx"",x,"""");k=false;};";
                              jsWriteOnZero = @"o(g,s);o(f,m);o(e,h);o(b,d);p(g,s);p(f,m);p(e,h);p(b,d);";
                           }

                           eachItem = string.Format(",b=\"{0}-day\",e=\"{0}-hr\",f=\"{0}-min\",g=\"{0}-sec\",j=true,k=true", unitId);
                        }
                        else
                        {
                           // Day and hour only; the day suffix keeps its separator and the hour
                           // suffix is trimmed.
                           tag.InnerHtml = string.Format("{0} <{6} id=\"{1}-day\" class=\"days\">{2}</{6}><{7} id=\"{1}-day-sfx\" class=\"days-sfx\">{4}</{7}><{6} id=\"{1}-hr\" class=\"hours\">{3}</{6}><{7} id=\"{1}-hr-sfx\" class=\"hours-sfx\">{5}</{7}>",
                          Trial.DisplayPrefix, unitId, 0, 0, ss_day, ss_hr.TrimEnd(new char[] { ',', ':', ' ' }),
                          startDiv,
                              endDiv);

                           if (request != null)
                           {
                              jsHideOnZero = useInnerText
                                                ? @"o(e,h);o(b,d);"
                                                : @"p(e,h);p(b,d);";

                              jsWriteOnZero = useInnerText
                                                ? @"o(e,h);o(b,d);"
                                                : @"p(e,h);p(b,d);";
                           }
                           else
                           {
                              jsHideOnZero = @"o(e,h);o(b,d);p(e,h);p(b,d);";
                              jsWriteOnZero = @"o(e,h);o(b,d);p(e,h);p(b,d);";
                           }

                           eachItem = string.Format(",b=\"{0}-day\",e=\"{0}-hr\"", unitId);
                        }

                        // With RemoveZero the day pair is hidden once days are 0, leaving the hour
                        // alone.
                        if(Trial.RemoveZero)
                        {
                           // The condition also tests q so the hide runs only on the first tick
                           // where it holds.
                           customRemoveScript.Append("if(d<=0&&q){");
                           customRemoveScript.Append(jsZeroDay);
                           customRemoveScript.Append("};");

                           // Declares q in the ticking function only when RemoveZero is on, which
                           // is also the only time customRemoveScript is appended.
                           zeroFlags = ",q=true";
                        }

                        break;
                     case "D/H/M":
                        // Day, hour and minute are shown together until all three are 0, then the
                        // display switches to seconds alone.
                        if (Trial.DrillDown)
                        {
                           // Only seconds and their suffix start hidden.
                           jsInitItem = "r(g,x,y);r(g+\"-sfx\",x,y);";

                           tag.InnerHtml = string.Format("{0} <{10} id=\"{1}-day\" class=\"days\">{2}</{10}><{11} id=\"{1}-day-sfx\" class=\"days-sfx\">{6}</{11}><{10} id=\"{1}-hr\" class=\"hours\">{3}</{10}><{11} id=\"{1}-hr-sfx\" class=\"hours-sfx\">{7}</{11}><{10} id=\"{1}-min\" class=\"minutes\">{4}</{10}><{11} id=\"{1}-min-sfx\" class=\"minutes-sfx\">{8}</{11}><{10} id=\"{1}-sec\" class=\"seconds\">{5}</{10}><{11} id=\"{1}-sec-sfx\" class=\"seconds-sfx\">{9}</{11}>",
                              Trial.DisplayPrefix, unitId, 0, 0, 0, 0, ss_day, ss_hr, ss_min.TrimEnd(new char[] { ',', ':', ' ' }), ss_sec.TrimEnd(new char[] { ',', ':', ' ' }),
                              startDiv,
                                    endDiv);

                           if (request != null)
                           {
                              // A single j step: once days, hours and minutes are all 0 they are
                              // hidden and seconds are shown.
                              jsHideOnZero = useInnerText
                                 ? @"o(g,s);o(f,m);o(e,h);o(b,d);if(d<=0&&h<=0&&m<=0&&j){r(b,x,y);r(e,x,y);r(f,x,y);r(b+""-sfx"",x,y);r(e+""-sfx"",x,y);r(f+""-sfx"",x,y);r(g,x,"""");r(g+""-sfx"",x,"""");j=false;}"
                                 : @"p(g,s);p(f,m);p(e,h);p(b,d);if(d<=0&&h<=0&&m<=0&&j){r(b,x,y);r(e,x,y);r(f,x,y);r(b+""-sfx"",x,y);r(e+""-sfx"",x,y);r(f+""-sfx"",x,y);r(g,x,"""");r(g+""-sfx"",x,"""");j=false;}";
                              
                              jsWriteOnZero = useInnerText
                                 ? @"o(g,s);o(f,m);o(e,h);o(b,d);"
                                 : @"p(g,s);p(f,m);p(e,h);p(b,d);";
                           }
                           else
                           {
                              jsHideOnZero = @"o(g,s);o(f,m);o(e,h);o(b,d);p(g,s);p(f,m);p(e,h);p(b,d);if(d<=0&&h<=0&&m<=0&&j){r(b,x,y);r(e,x,y);r(f,x,y);r(b+""-sfx"",x,y);r(e+""-sfx"",x,y);r(f+""-sfx"",x,y);r(g,x,"""");r(g+""-sfx"",x,"""");j=false;}";
                              jsWriteOnZero = @"o(g,s);o(f,m);o(e,h);o(b,d);p(g,s);p(f,m);p(e,h);p(b,d);";
                           }

                           eachItem = string.Format(",b=\"{0}-day\",e=\"{0}-hr\",f=\"{0}-min\",g=\"{0}-sec\",j=true", unitId);
                        }
                        else
                        {
                           // Three units: day and hour suffixes keep separators and the minute
                           // suffix is trimmed.
                           tag.InnerHtml = string.Format("{0} <{8} id=\"{1}-day\" class=\"days\">{2}</{8}><{9} id=\"{1}-day-sfx\" class=\"days-sfx\">{5}</{9}><{8} id=\"{1}-hr\" class=\"hours\">{3}</{8}><{9} id=\"{1}-hr-sfx\" class=\"hours-sfx\">{6}</{9}><{8} id=\"{1}-min\" class=\"minutes\">{4}</{8}><{9} id=\"{1}-min-sfx\" class=\"minutes-sfx\">{7}</{9}>",
                              Trial.DisplayPrefix, unitId, 0, 0, 0, ss_day, ss_hr, ss_min.TrimEnd(new char[] { ',', ':', ' ' }),
                              startDiv,
                              endDiv);

                           if (request != null)
                           {
                              jsHideOnZero = useInnerText
                                                ? @"o(f,m);o(e,h);o(b,d);"
                                                : @"p(f,m);p(e,h);p(b,d);";

                              jsWriteOnZero = useInnerText
                                                ? @"o(f,m);o(e,h);o(b,d);"
                                                : @"p(f,m);p(e,h);p(b,d);";
                           }
                           else
                           {
                              jsHideOnZero = @"o(f,m);o(e,h);o(b,d);p(f,m);p(e,h);p(b,d);";
                              jsWriteOnZero = @"o(f,m);o(e,h);o(b,d);p(f,m);p(e,h);p(b,d);";
                           }

                           eachItem = string.Format(",b=\"{0}-day\",e=\"{0}-hr\",f=\"{0}-min\"", unitId);
                        }

                        // Hides the day pair once days are 0, then the hour pair once days and
                        // hours are both 0, each guarded by its own flag so each runs once.
                        if (Trial.RemoveZero)
                        {
                           customRemoveScript.Append("if(d<=0&&q){");
                           customRemoveScript.Append(jsZeroDay);
                           customRemoveScript.Append("};");
                           customRemoveScript.Append("if(d<=0&&h<=0&&u){");
                           customRemoveScript.Append(jsZeroHour);
                           customRemoveScript.Append("};");

                           zeroFlags = ",q=true,u=true";
                        }
                        break;
                     case "D/H/M/S":
                        // Same markup as the default layout; this case sets no drill-down
                        // fragments, so jsInitItem stays empty and Trial.DrillDown has no visible
                        // effect here.
                        tag.InnerHtml = string.Format("{0} <{10} id=\"{1}-day\" class=\"days\">{2}</{10}><{11} id=\"{1}-day-sfx\" class=\"days-sfx\">{6}</{11}><{10} id=\"{1}-hr\" class=\"hours\">{3}</{10}><{11} id=\"{1}-hr-sfx\" class=\"hours-sfx\">{7}</{11}><{10} id=\"{1}-min\" class=\"minutes\">{4}</{10}><{11} id=\"{1}-min-sfx\" class=\"minutes-sfx\">{8}</{11}><{10} id=\"{1}-sec\" class=\"seconds\">{5}</{10}><{11} id=\"{1}-sec-sfx\" class=\"seconds-sfx\">{9}</{11}>",
                           Trial.DisplayPrefix, unitId, 0, 0, 0, 0, ss_day, ss_hr, ss_min, ss_sec, startDiv, endDiv);

                        // With no request the defaults set earlier stay, which already call both
                        // setters for all four units.
                        if (request != null)
                        {
                           jsHideOnZero = useInnerText
                              ? @"o(g,s);o(f,m);o(e,h);o(b,d);"
                              : @"p(g,s);p(f,m);p(e,h);p(b,d);";

                           jsWriteOnZero = useInnerText
                                 ? @"o(g,s);o(f,m);o(e,h);o(b,d);"
                                 : @"p(g,s);p(f,m);p(e,h);p(b,d);";
                        }

                        // Removes leading zero units in order: day, then hour, then minute, each
                        // once its value and every larger one are 0.
                        if (Trial.RemoveZero)
                        {
                           customRemoveScript.Append("if(d<=0&&q){");
                           customRemoveScript.Append(jsZeroDay);
                           customRemoveScript.Append("};");
                           customRemoveScript.Append("if(d<=0&&h<=0&&u){");
                           customRemoveScript.Append(jsZeroHour);
                           customRemoveScript.Append("};");
                           customRemoveScript.Append("if(d<=0&&h<=0&&m<=0&&w){");
                           customRemoveScript.Append(jsZeroMinute);
                           customRemoveScript.Append("};");

                           zeroFlags = ",q=true,u=true,w=true";
                        }
                        break;
                     case "H":
                        // Folds whole days into hours and sets d to 0. For 90061 s: h = 1 + 1*24 =
                        // 25, m=1, s=1.
                        jsSplitTime = "ms=ms/1000;dt.s=fl(ms%60);dt.m=fl((ms/60)%60);dt.h=fl(((ms/60)/60)%24)+(fl(((ms/60)/60)/24)*24);dt.d=0;";

                        if (Trial.DrillDown)
                        {
                           // Hides seconds and minutes with their suffixes at start, leaving hours
                           // visible.
                           jsInitItem = "r(g,x,y);r(g+\"-sfx\",x,y);r(f,x,y);r(f+\"-sfx\",x,y);";

                           tag.InnerHtml = string.Format("{0} <{8} id=\"{1}-hr\" class=\"hours\">{2}</{8}><{9} id=\"{1}-hr-sfx\" class=\"hours-sfx\">{5}</{9}><{8} id=\"{1}-min\" class=\"minutes\">{3}</{8}><{9} id=\"{1}-min-sfx\" class=\"minutes-sfx\">{6}</{9}><{8} id=\"{1}-sec\" class=\"seconds\">{4}</{8}><{9} id=\"{1}-sec-sfx\" class=\"seconds-sfx\">{7}</{9}>",
                            Trial.DisplayPrefix, unitId, 0, 0, 0, ss_hr.TrimEnd(new char[] { ',', ':', ' ' }), ss_min.TrimEnd(new char[] { ',', ':', ' ' }), ss_sec,
                            startDiv,
                                    endDiv);

                           if (request != null)
                           {
                              // Two steps: when hours reach 0 the k branch shows minutes; when
                              // hours and minutes are both 0 the j branch shows seconds only.
                              jsHideOnZero = useInnerText
                                 ? @"o(g,s);o(f,m);o(e,h);if(h<=0&&m<=0&&j){r(e,x,y);r(f,x,y);r(e+""-sfx"",x,y);r(f+""-sfx"",x,y);r(g,x,"""");r(g+""-sfx"",x,"""");j=false;k=false;}else if(h<=0&&k){r(e,x,y);r(e+""-sfx"",x,y);r(f,x,"""");r(f+""-sfx"",x,"""");k=false;};"
                                 : @"p(g,s);p(f,m);p(e,h);if(h<=0&&m<=0&&j){r(e,x,y);r(f,x,y);r(e+""-sfx"",x,y);r(f+""-sfx"",x,y);r(g,x,"""");r(g+""-sfx"",x,"""");j=false;k=false;}else if(h<=0&&k){r(e,x,y);r(e+""-sfx"",x,y);r(f,x,"""");r(f+""-sfx"",x,"""");k=false;};";

                              jsWriteOnZero = useInnerText
                                 ? @"o(g,s);o(f,m);o(e,h);"
                                 : @"p(g,s);p(f,m);p(e,h);";
                           }
                           else
                           {
                              jsHideOnZero = @"o(g,s);o(f,m);o(e,h);p(g,s);p(f,m);p(e,h);if(h<=0&&m<=0&&j){r(e,x,y);r(f,x,y);r(e+""-sfx"",x,y);r(f+""-sfx"",x,y);r(g,x,"""");r(g+""-sfx"",x,"""");j=false;k=false;}else if(h<=0&&k){r(e,x,y);r(e+""-sfx"",x,y);r(f,x,"""");r(f+""-sfx"",x,"""");k=false;};";
                              jsWriteOnZero = @"o(g,s);o(f,m);o(e,h);p(g,s);p(f,m);p(e,h);";
                           }

                           // Declares only the hour, minute and second ids plus the two step
                           // flags; there is no day element in this markup.
                           eachItem = string.Format(",e=\"{0}-hr\",f=\"{0}-min\",g=\"{0}-sec\",j=true,k=true", unitId);
                        }
                        else
                        {
                           // Hours only; minutes and seconds are still counted but never shown.
                           tag.InnerHtml = string.Format("{0} <{4} id=\"{1}-hr\" class=\"hours\">{2}</{4}><{5} id=\"{1}-hr-sfx\" class=\"hours-sfx\">{3}</{5}>",
                          Trial.DisplayPrefix, unitId, 0, ss_hr.TrimEnd(new char[] { ',', ':', ' ' }),
                          startDiv,
                              endDiv);

                           if (request != null)
                           {
                              jsHideOnZero = useInnerText
                                                ? @"o(e,h);"
                                                : @"p(e,h);";

                              jsWriteOnZero = useInnerText
                                                ? @"o(e,h);"
                                                : @"p(e,h);";
                           }
                           else
                           {
                              jsHideOnZero = @"o(e,h);p(e,h);";
                              jsWriteOnZero = @"o(e,h);p(e,h);";
                           }

                           eachItem = string.Format(",e=\"{0}-hr\"", unitId);
                        }
                        break;
                     case "H/M":
                        // Same folding as the hours-only format, so days are counted as extra
                        // hours.
                        jsSplitTime = "ms=ms/1000;dt.s=fl(ms%60);dt.m=fl((ms/60)%60);dt.h=fl(((ms/60)/60)%24)+(fl(((ms/60)/60)/24)*24);dt.d=0;";

                        if (Trial.DrillDown)
                        {
                           jsInitItem = "r(g,x,y);r(g+\"-sfx\",x,y);";

                           // The hour suffix keeps its separator since minutes follow it; the
                           // minute suffix is trimmed because the minute can end the visible text.
                           tag.InnerHtml = string.Format("{0} <{8} id=\"{1}-hr\" class=\"hours\">{2}</{8}><{9} id=\"{1}-hr-sfx\" class=\"hours-sfx\">{5}</{9}><{8} id=\"{1}-min\" class=\"minutes\">{3}</{8}><{9} id=\"{1}-min-sfx\" class=\"minutes-sfx\">{6}</{9}><{8} id=\"{1}-sec\" class=\"seconds\">{4}</{8}><{9} id=\"{1}-sec-sfx\" class=\"seconds-sfx\">{7}</{9}>",
                            Trial.DisplayPrefix, unitId, 0, 0, 0, ss_hr, ss_min.TrimEnd(new char[] { ',', ':', ' ' }), ss_sec,
                            startDiv,
                                    endDiv);

                           if (request != null)
                           {
                              // A single j step: hours and minutes are shown until both are 0,
                              // then only seconds.
                              jsHideOnZero = useInnerText
                                 ? @"o(g,s);o(f,m);o(e,h);if(h<=0&&m<=0&&j){r(e,x,y);r(f,x,y);r(e+""-sfx"",x,y);r(f+""-sfx"",x,y);r(g,x,"""");r(g+""-sfx"",x,"""");j=false;};"
                                 : @"p(g,s);p(f,m);p(e,h);if(h<=0&&m<=0&&j){r(e,x,y);r(f,x,y);r(e+""-sfx"",x,y);r(f+""-sfx"",x,y);r(g,x,"""");r(g+""-sfx"",x,"""");j=false;};";

                              jsWriteOnZero = useInnerText
                                 ? @"o(g,s);o(f,m);o(e,h);"
                                 : @"p(g,s);p(f,m);p(e,h);";
                           }
                           else
                           {
                              jsHideOnZero = @"o(g,s);o(f,m);o(e,h);p(g,s);p(f,m);p(e,h);if(h<=0&&m<=0&&j){r(e,x,y);r(f,x,y);r(e+""-sfx"",x,y);r(f+""-sfx"",x,y);r(g,x,"""");r(g+""-sfx"",x,"""");j=false;};";
                              jsWriteOnZero = @"o(g,s);o(f,m);o(e,h);p(g,s);p(f,m);p(e,h);";
                           }

                           eachItem = string.Format(",e=\"{0}-hr\",f=\"{0}-min\",g=\"{0}-sec\",j=true", unitId);
                        }
                        else
                        {
                           // Hours and minutes; the minute suffix is trimmed as the last visible
                           // unit.
                           tag.InnerHtml = string.Format("{0} <{6} id=\"{1}-hr\" class=\"hours\">{2}</{6}><{7} id=\"{1}-hr-sfx\" class=\"hours-sfx\">{4}</{7}><{6} id=\"{1}-min\" class=\"minutes\">{3}</{6}><{7} id=\"{1}-min-sfx\" class=\"minutes-sfx\">{5}</{7}>",
                              Trial.DisplayPrefix, unitId, 0, 0, ss_hr, ss_min.TrimEnd(new char[] { ',', ':', ' ' }),
                            startDiv,
                              endDiv);

                           if (request != null)
                           {
                              jsHideOnZero = useInnerText
                                                ? @"o(f,m);o(e,h);"
                                                : @"p(f,m);p(e,h);";

                              jsWriteOnZero = useInnerText
                                                ? @"o(f,m);o(e,h);"
                                                : @"p(f,m);p(e,h);";
                           }
                           else
                           {
                              jsHideOnZero = @"o(f,m);o(e,h);p(f,m);p(e,h);";
                              jsWriteOnZero = @"o(f,m);o(e,h);p(f,m);p(e,h);";
                           }

                           eachItem = string.Format(",e=\"{0}-hr\",f=\"{0}-min\"", unitId);
                        }


                        // Hides the hour pair once hours reach 0, leaving minutes alone; applies
                        // to both drill-down and plain layouts of this format.
                        if (Trial.RemoveZero)
                        {
                           customRemoveScript.Append("if(h<=0&&u){");
                           customRemoveScript.Append(jsZeroHour);
                           customRemoveScript.Append("};");

                           zeroFlags = ",u=true";
                        }
                        break;
                     case "H/M/S":
                        // Same folding again so day counts appear inside the hours value.
                        jsSplitTime = "ms=ms/1000;dt.s=fl(ms%60);dt.m=fl((ms/60)%60);dt.h=fl(((ms/60)/60)%24)+(fl(((ms/60)/60)/24)*24);dt.d=0;";

                        tag.InnerHtml = string.Format("{0} <{8} id=\"{1}-hr\" class=\"hours\">{2}</{8}><{9} id=\"{1}-hr-sfx\" class=\"hours-sfx\">{5}</{9}><{8} id=\"{1}-min\" class=\"minutes\">{3}</{8}><{9} id=\"{1}-min-sfx\" class=\"minutes-sfx\">{6}</{9}><{8} id=\"{1}-sec\" class=\"seconds\">{4}</{8}><{9} id=\"{1}-sec-sfx\" class=\"seconds-sfx\">{7}</{9}>",
                           Trial.DisplayPrefix, unitId, 0, 0, 0, ss_hr, ss_min, ss_sec,
                            startDiv,
                              endDiv);

                        if (request != null)
                        {
                           jsHideOnZero = useInnerText
                              ? @"o(g,s);o(f,m);o(e,h);"
                              : @"p(g,s);p(f,m);p(e,h);";

                           jsWriteOnZero = useInnerText
                                 ? @"o(g,s);o(f,m);o(e,h);"
                                 : @"p(g,s);p(f,m);p(e,h);";
                        }
                        else
                        {
                           jsHideOnZero = @"o(g,s);o(f,m);o(e,h);p(g,s);p(f,m);p(e,h);";
                           jsWriteOnZero = @"o(g,s);o(f,m);o(e,h);p(g,s);p(f,m);p(e,h);";
                        }

                        eachItem = string.Format(",e=\"{0}-hr\",f=\"{0}-min\",g=\"{0}-sec\"", unitId);

                        // Hides hours once they are 0, then minutes once hours and minutes are
                        // both 0.
                        if (Trial.RemoveZero)
                        {
                           customRemoveScript.Append("if(h<=0&&u){");
                           customRemoveScript.Append(jsZeroHour);
                           customRemoveScript.Append("};");
                           customRemoveScript.Append("if(h<=0&&m<=0&&w){");
                           customRemoveScript.Append(jsZeroMinute);
                           customRemoveScript.Append("};");

                           zeroFlags = ",u=true,w=true";
                        }
                        break;
                     case "M":
                        // Folds hours and days into minutes and zeroes h and d. For 90061 s: m = 1
                        // + 1*60 + 1*1440 = 1501, s=1.
                        jsSplitTime = "ms=ms/1000;dt.s=fl(ms%60);dt.m=fl((ms/60)%60)+(fl(((ms/60)/60)%24)*60)+(fl(((ms/60)/60)/24)*1440);dt.h=0;dt.d=0;";

                        if (Trial.DrillDown)
                        {
                           // Hides seconds with their suffix at start, leaving minutes visible.
                           jsInitItem = "r(g,x,y);r(g+\"-sfx\",x,y);";

                           tag.InnerHtml = string.Format("{0} <{6} id=\"{1}-min\" class=\"minutes\">{2}</{6}><{7} id=\"{1}-min-sfx\" class=\"minutes-sfx\">{4}</{7}><{6} id=\"{1}-sec\" class=\"seconds\">{3}</{6}><{7} id=\"{1}-sec-sfx\" class=\"seconds-sfx\">{5}</{7}>",
                            Trial.DisplayPrefix, unitId, 0, 0, ss_min.TrimEnd(new char[] { ',', ':', ' ' }), ss_sec,
                            startDiv,
                                    endDiv);

                           if (request != null)
                           {
                              // When minutes reach 0 they are hidden and seconds are shown, once,
                              // guarded by j.
                              jsHideOnZero = useInnerText
                                 ? @"o(g,s);o(f,m);if(m<=0&&j){r(f,x,y);r(f+""-sfx"",x,y);r(g,x,"""");r(g+""-sfx"",x,"""");j=false;};"
                                 : @"p(g,s);p(f,m);if(m<=0&&j){r(f,x,y);r(f+""-sfx"",x,y);r(g,x,"""");r(g+""-sfx"",x,"""");j=false;};";

                              jsWriteOnZero = useInnerText
                                 ? @"o(g,s);o(f,m);"
                                 : @"p(g,s);p(f,m);";
                           }
                           else
                           {
                              jsHideOnZero = @"o(g,s);o(f,m);p(g,s);p(f,m);if(m<=0&&j){r(f,x,y);r(f+""-sfx"",x,y);r(g,x,"""");r(g+""-sfx"",x,"""");j=false;};";
                              jsWriteOnZero = @"o(g,s);o(f,m);p(g,s);p(f,m);";
                           }

                           eachItem = string.Format(",f=\"{0}-min\",g=\"{0}-sec\",j=true", unitId);
                        }
                        else
                        {
                           // Minutes only; seconds are counted but not shown.
                           tag.InnerHtml = string.Format("{0} <{4} id=\"{1}-min\" class=\"minutes\">{2}</{4}><{5} id=\"{1}-min-sfx\" class=\"minutes-sfx\">{3}</{5}>",
                          Trial.DisplayPrefix, unitId, 0, ss_min.TrimEnd(new char[] { ',', ':', ' ' }),
                            startDiv,
                              endDiv);

                           if (request != null)
                           {
                              jsHideOnZero = useInnerText
                                                ? @"o(f,m);"
                                                : @"p(f,m);";

                              jsWriteOnZero = useInnerText
                                                ? @"o(f,m);"
                                                : @"p(f,m);";
                           }
                           else
                           {
                              jsHideOnZero = @"o(f,m);p(f,m);";
                              jsWriteOnZero = @"o(f,m);p(f,m);";
                           }

                           eachItem = string.Format(",f=\"{0}-min\"", unitId);
                        }
                        break;
                     case "M/S":
                        // Minutes with days and hours folded in, plus seconds.
                        jsSplitTime = "ms=ms/1000;dt.s=fl(ms%60);dt.m=fl((ms/60)%60)+(fl(((ms/60)/60)%24)*60)+(fl(((ms/60)/60)/24)*1440);dt.h=0;dt.d=0;";

                        tag.InnerHtml = string.Format("{0} <{6} id=\"{1}-min\" class=\"minutes\">{2}</{6}><{7} id=\"{1}-min-sfx\" class=\"minutes-sfx\">{4}</{7}><{6} id=\"{1}-sec\" class=\"seconds\">{3}</{6}><{7} id=\"{1}-sec-sfx\" class=\"seconds-sfx\">{5}</{7}>",
                        Trial.DisplayPrefix, unitId, 0, 0, ss_min, ss_sec,
                            startDiv,
                              endDiv);

                        if (request != null)
                        {
                           jsHideOnZero = useInnerText
                              ? @"o(g,s);o(f,m);"
                              : @"p(g,s);p(f,m);";

                           jsWriteOnZero = useInnerText
                                 ? @"o(g,s);o(f,m);"
                                 : @"p(g,s);p(f,m);";
                        }
                        else
                        {
                           jsHideOnZero = @"o(g,s);o(f,m);p(g,s);p(f,m);";
                           jsWriteOnZero = @"o(g,s);o(f,m);p(g,s);p(f,m);";
                        }

                        eachItem = string.Format(",f=\"{0}-min\",g=\"{0}-sec\"", unitId);

                        // Hides the minute pair once minutes reach 0, leaving seconds alone.
                        if (Trial.RemoveZero)
                        {
                           customRemoveScript.Append("if(m<=0&&w){");
                           customRemoveScript.Append(jsZeroMinute);
                           customRemoveScript.Append("};");

                           zeroFlags = ",w=true";
                        }

                        break;
                     case "S":
                        // Folds everything into seconds. For 90061 s: s = 1 + 1*60 + 1*3600 +
                        // 1*86400 = 90061, with m, h and d all 0.
                        jsSplitTime = "ms=ms/1000;dt.s=fl(ms%60)+(fl((ms/60)%60)*60)+(fl(((ms/60)/60)%24)*3600)+(fl(((ms/60)/60)/24)*86400);dt.m=0;dt.h=0;dt.d=0;";

                        tag.InnerHtml = string.Format("{0} <{4} id=\"{1}-sec\" class=\"seconds\">{2}</{4}><{5} id=\"{1}-sec-sfx\" class=\"seconds-sfx\">{3}</{5}>",
                        Trial.DisplayPrefix, unitId, 0, ss_sec,
                            startDiv,
                              endDiv);

                        if (request != null)
                        {
                           jsHideOnZero = useInnerText
                              ? @"o(g,s);"
                              : @"p(g,s);";

                           jsWriteOnZero = useInnerText
                                 ? @"o(g,s);"
                                 : @"p(g,s);";
                        }
                        else
                        {
                           jsHideOnZero = @"o(g,s);p(g,s);";
                           jsWriteOnZero = @"o(g,s);p(g,s);";
                        }

                        // Only g is declared, matching the single seconds element.
                        eachItem = string.Format(",g=\"{0}-sec\"", unitId);
                        break;
                  }
               }

               // Everything from here to the closing tag forms one script block; dt, dd and mt
               // names carry the per-call suffixes so several countdowns can share a page.
               sb.Append("<script type=\"text/javascript\">");
               // A global object that the filler function fills with d, h, m and s before the
               // ticking function reads it.
               sb.Append(string.Format("var dt{0}=", stateId));
               sb.Append("{},");
               sb.Append(string.Format("dd{0}=", stateId));
               // Start of the filler function; fl is floor, used by every split fragment.
               sb.Append("function(dt){var fl=function(a){return Math.floor(a);},");

               // With UtcDates the end date is compared against the current UTC time instead of
               // the browser's local time.
               if (Trial.UtcDates)
               {
                  // Month is reduced by 1 because JavaScript Date months run from 0. Both dates
                  // are built through the local-time constructor from UTC fields, so the local
                  // offset cancels and the difference is end time minus UTC now.
                  sb.Append(string.Format("nd=new Date(),ms=new Date({0},{1},{2},{3},{4},{5})-new Date(nd.getUTCFullYear(),nd.getUTCMonth(),nd.getUTCDate(),nd.getUTCHours(),nd.getUTCMinutes(),nd.getUTCSeconds());", dt.Year, dt.Month - 1, dt.Day, dt.Hour, dt.Minute, dt.Second));
               }
               else
               {
                  // Here the end date's fields are read as browser local time and compared with
                  // the local current time.
                  sb.Append(string.Format("ms=new Date({0},{1},{2},{3},{4},{5})-new Date();", dt.Year, dt.Month - 1, dt.Day, dt.Hour, dt.Minute, dt.Second));
               }

               // The split fragment chosen by format closes the filler function; ms is negative if
               // the end date is already past.
               sb.Append(jsSplitTime);
               sb.Append("},");

               // The ticking function copies the filled units into locals and counts those down;
               // dt is not updated after this.
               sb.Append(string.Format("mt{0}", timerId));
               sb.Append("=function(dt){");

               // x and y are the attribute name and the hiding style passed to r, and a holds the
               // outer element id; eachItem then adds the element ids and step flags for the
               // chosen format.
               sb.Append(string.Format(@"var d=dt.d,h=dt.h,m=dt.m,s=dt.s,x=""style"",y=""display:none;visibile:hidden;"",a=""{0}-trial""{1}",trialId,eachItem));

               // Same condition that later appends customRemoveScript, so its flags are declared
               // only when used.
               if (Trial.RemoveZero)
               {
                  sb.Append(zeroFlags);
               }

               // c stops both the countdown and the end action after the first time zero is
               // reached. o sets innerText, p sets textContent and r sets an attribute on the
               // element with the given id.
               sb.Append(",c=true,o=function(a,b){document.getElementById(a).innerText=b;},p=function(a,b){document.getElementById(a).textContent=b;},r=function(a,b,c){document.getElementById(a).setAttribute(b,c);}");
               // setInterval calls t once a second; t is a function declaration, so it is already
               // defined when setInterval starts. When all four values are exactly 0, the end
               // branch runs.
               sb.Append(",v=setInterval(function(){t()},1000);function t(){if(d==0&&h==0&&m==0&&s==0){if(c){c=false;");

               // Runs once, the first tick on which every unit is 0, because c is cleared just
               // before it.
               sb.Append(Trial.CustomJScript);

               // Borrows from larger units as each one drops below 0. Example from 1d 0h 0m 0s: s
               // becomes -1 then 59, m becomes -1 then 59, h becomes -1 then 23 and d drops to 0,
               // giving 0d 23h 59m 59s.
               sb.Append("}}else{if(c){if(s>-1){s--;}if(s<0){if(d>0||h>0||m>0)s=59;if(m>-1){m--;}}if(m<0){if(d>0||h>0)m=59;if(h>-1){h--;}}if(h<0){if(d>0){h=23;d--;}}");
               // Writes the new values and, in drill-down formats, switches visible units; it runs
               // only while c is true.
               sb.Append(jsHideOnZero);

               // Zero-removal checks run after the values are written on the same tick.
               if (Trial.RemoveZero)
               {
                  sb.Append(customRemoveScript.ToString());
               }

               // Closes the countdown branch, t and the tick body.
               sb.Append("}}}");

               // Hides the smaller units once as the ticking function starts, before the first
               // tick.
               if (Trial.DrillDown)
               {
                  sb.Append(jsInitItem);
               }

               // First write of the real values, so the display is correct before the first
               // one-second tick.
               sb.Append(jsWriteOnZero);
               sb.Append("};");
               // The filler must run before the ticking function, since the ticking function reads
               // d, h, m and s from the same dt object at its start.
               sb.Append(string.Format("dd{0}(dt{0});mt{1}(dt{0});", stateId, timerId));
               sb.Append("</script>");
            }
            else
            {
               // After the trial has ended no countdown is rendered; only the custom script runs,
               // once when the page loads.
               sb.Append("<script type=\"text/javascript\">");
               sb.Append(Trial.CustomJScript);
               sb.Append("</script>");
            }
         }

         // TagBuilder renders its full element when converted to text; placing it before the
         // script means its child elements exist when the script looks them up by id.
         sb.Insert(0, tag);

         // Contains only the rendered element when Trial.On is false, since nothing was added to
         // sb.
         return sb.ToString();
      }
   }
}
