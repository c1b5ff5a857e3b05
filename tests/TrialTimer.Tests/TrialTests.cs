/*
 * Checks how Trial.Ended compares EndDate with the current time. The tests cover UTC dates, a
 * named time zone, an unknown zone that falls back to local time and keeps the error message, and
 * a DateProcess callback that refreshes EndDate on each read only while RunDateProcess is true.
 */
using System;
using Mvc.Trialer;
using Xunit;

namespace TrialTimer.Tests
{
    public class TrialTests : TrialTest
    {
        [Fact]
        public void UtcTrialEndsOnceUtcNowPassesEndDate()
        {
            Trial.UtcDates = true;
            Trial.EndDate = DateTime.UtcNow.AddMinutes(-1);
            Assert.True(Trial.Ended);
            Trial.EndDate = DateTime.UtcNow.AddMinutes(1);
            Assert.False(Trial.Ended);
        }

        [Fact]
        public void EndDateIsReadAsTheWallClockOfTheTimeZone()
        {
            // Tokyo is UTC+9 all year.
            Trial.TimeZone = "Asia/Tokyo";
            // Tokyo's clock is UTC plus 9 hours, so an end date of UTC plus 8 hours read as Tokyo
            // time is an hour in the past; plus 10 hours is an hour ahead.
            Trial.EndDate = DateTime.UtcNow.AddHours(8);
            Assert.True(Trial.Ended);
            Trial.EndDate = DateTime.UtcNow.AddHours(10);
            Assert.False(Trial.Ended);
        }

        [Fact]
        public void UnknownTimeZoneKeepsItsErrorAndFallsBackToLocalTime()
        {
            // Takes the framework's own message for the unknown id, so Trial.ErrorMessage can be
            // compared with it.
            var expected = Assert.Throws<TimeZoneNotFoundException>(() => TimeZoneInfo.FindSystemTimeZoneById("No/Such_Zone")).Message;
            Trial.TimeZone = "No/Such_Zone";
            Trial.EndDate = DateTime.Now.AddMinutes(-1);
            Assert.True(Trial.Ended);
            Assert.Equal(expected, Trial.ErrorMessage);
            Trial.EndDate = DateTime.Now.AddMinutes(1);
            Assert.False(Trial.Ended);
        }

        [Fact]
        public void DateProcessRunsOnEveryReadOnlyWhileRunDateProcessIsSet()
        {
            var runs = 0;
            // Each read runs the callback, which resets EndDate to yesterday, so the future date
            // set next is overwritten and the counter reaches 2 after two reads.
            Trial.DateProcess = () => { runs++; Trial.EndDate = DateTime.Now.AddDays(-1); };
            Trial.EndDate = DateTime.Now.AddDays(1);
            Assert.True(Trial.Ended);
            Assert.True(Trial.Ended);
            Assert.Equal(2, runs);

            // With the callback switched off, the future date stays in place, Ended is false, and
            // the counter does not move.
            Trial.RunDateProcess = false;
            Trial.EndDate = DateTime.Now.AddDays(1);
            Assert.False(Trial.Ended);
            Assert.Equal(2, runs);
        }
    }
}
