/*
 * Holds a profile's post-processing switch and an optional date window whose bounds are widened to
 * whole days, so IsValidDate tests a date against an inclusive range from midnight on DateFrom's
 * day to the last millisecond of DateTo's day.
 */
using System;

namespace AEPShared
{
    public class PostProcessing
    {
        public bool Active { get; set; }
        public bool LimitTimeSpan { get; set; }
        private DateTime _dateFrom;
        public DateTime DateFrom
        {
            get
            {
                return _dateFrom;
            }
            set
            {
                // Subtracts each time component to reach midnight. For example, 14:35:12.500
                // becomes 00:00:00.000 on the same day.
                _dateFrom = value.AddHours(-value.Hour).AddMinutes(-value.Minute).AddSeconds(-value.Second).AddMilliseconds(-value.Millisecond);
            }
        }

        private DateTime _dateTo;
        public DateTime DateTo
        {
            get
            {
                return _dateTo;
            }
            set
            {
                // Moves to 23:59:59.999 of the same day, so any moment on DateTo's day passes the
                // upper bound.
                _dateTo = value.AddHours(-value.Hour).AddHours(23).AddMinutes(-value.Minute).AddMinutes(59).AddSeconds(-value.Second).AddSeconds(59).AddMilliseconds(-value.Millisecond).AddMilliseconds(999);
            }
        }

        public PostProcessing()
        {
            Reset();
        }

        public void Reset()
        {
            Active = false;
            LimitTimeSpan = false;
            // Writes the backing fields directly, so these defaults keep the current time of day
            // and are not rounded by the setters.
            _dateFrom = DateTime.Now.AddDays(-1);
            _dateTo = DateTime.Now;
        }

        public bool IsValidDate(DateTime date)
        {
            // When LimitTimeSpan is off, every date is valid.
            return !LimitTimeSpan || (date >= DateFrom && date <= DateTo);
        }
    }
}
