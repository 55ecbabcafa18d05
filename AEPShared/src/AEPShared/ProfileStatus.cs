/*
 * Per-profile record of the last regular run and of the last catch-up run with its date range,
 * plus helpers that format these for display in a given culture, where DateTime.MinValue means
 * never.
 */
using System;

namespace AEPShared
{
    public class ProfileStatus
    {
        public int ProfileId { get; set; }
        public DateTime LastApplicationTime { get; set; } = DateTime.MinValue;
        public DateTime LastCaughtUpTime { get; set; } = DateTime.MinValue;

        /// <summary>
        /// These two bounds mark an unlimited range: a status whose CaughtUpFrom and CaughtUpTo
        /// still equal these values was never given limits.
        /// </summary>
        public static DateTime cUnlimitedCaughtUpFrom = DateTime.MinValue;
        public static DateTime cUnlimitedCaughtUpTo = DateTime.MaxValue;
        public DateTime CaughtUpFrom { get; set; } = cUnlimitedCaughtUpFrom;
        public DateTime CaughtUpTo { get; set; } = cUnlimitedCaughtUpTo;

        public string GetLastApplicationTime(System.Globalization.CultureInfo originalCultureInfo)
        {
            if (LastApplicationTime == DateTime.MinValue)
            {
                return "-";
            }
            else
            {
                return LastApplicationTime.ToString(originalCultureInfo);
            }
        }
        public string GetLastCaughtUpTime(System.Globalization.CultureInfo originalCultureInfo)
        {
            string result = "-";
            // With both bounds set, the result is the time plus a short-date range, e.g. "time
            // (from - to)". With both bounds unlimited, it is the time plus the unbegrenzt text. A
            // time never set, or a range with only one bound unlimited, leaves "-".
            if (LastCaughtUpTime != DateTime.MinValue && CaughtUpFrom != cUnlimitedCaughtUpFrom && CaughtUpTo != cUnlimitedCaughtUpTo)
            {
                result = LastCaughtUpTime.ToString(originalCultureInfo) + " (" + CaughtUpFrom.ToString("d", originalCultureInfo) + " - " + CaughtUpTo.ToString("d", originalCultureInfo) + ")";
            }
            else if (LastCaughtUpTime != DateTime.MinValue && CaughtUpFrom == cUnlimitedCaughtUpFrom && CaughtUpTo == cUnlimitedCaughtUpTo)
            {
                result = LastCaughtUpTime.ToString(originalCultureInfo) + " (" + SharedGlobalStrings.unbegrenzt + ")";
            }

            return result;
        }
    }
}
