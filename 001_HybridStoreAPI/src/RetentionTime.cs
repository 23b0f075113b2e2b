/*
 * Builds and checks UTC retention dates, where a negative day count yields the fixed ForeverUtc
 * date and any date in year 9999 or later counts as forever. The protection check, second count
 * and display text each test IsForever first. CorrectDate clamps a requested date in place against
 * the forever limit, a minimum retention period and the 2000 floor.
 */
using System;

namespace HybridStore.API
{
    public class RetentionTime
    {
        /// <summary>
        /// Forever = 9999-12-31
        /// </summary>
        public static readonly DateTime ForeverUtc = new DateTime(9999, 12, 31, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// MinValue = 2000-01-01
        /// </summary>
        public static readonly DateTime MinValueUtc = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime Create(int days)
        {
            // Counts from today's UTC midnight, not from now, so 3 days requested at 15:00 gives
            // midnight three days later and 0 days gives a time already past.
            if (days < 0)
                return ForeverUtc;
            else
                return DateTime.UtcNow.Date.AddDays(days);
        }

        public static DateTime Create(DateTime startDate, int days)
        {
            if (days < 0)
                return ForeverUtc;
            else
                return startDate.ToUniversalTime().Date.AddDays(days);
        }

        public static bool IsProtected(DateTime retentionDate)
        {
            if (IsForever(retentionDate))
                return true;
            
            return DateTime.UtcNow < retentionDate;
        }

        public static bool IsForever(DateTime retentionDate)
        {
            return retentionDate.Year >= 9999;
        }

        public static long ToSeconds(DateTime retentionDate, long foreverValue = -1)
        {
            if (IsForever(retentionDate))
                return foreverValue;

            var now = DateTime.UtcNow;
            // Expired dates give 0 instead of a negative count; otherwise the fraction is dropped,
            // so 90.7 seconds left returns 90.
            if (now > retentionDate)
                return 0;
            else
                return (long)(retentionDate - now).TotalSeconds;
        }

        public static string ToDisplayString(DateTime retentionDate)
        {
            if (IsForever(retentionDate))
                return "<forever>";
            else
                return retentionDate.ToString();
        }

        /// <summary>
        /// The checks run in this order and stop at the first change, which the return value
        /// reports; with minRetentionDays 30, a date 10 days after now becomes now plus 30 days.
        /// </summary>
        public static bool CorrectDate(ref DateTime retDate, DateTime now, int minRetentionDays)
        {
            if (retDate > ForeverUtc)
            {
                retDate = ForeverUtc;
                return true;
            }

            if (minRetentionDays > 0)
            {
                DateTime minRetDate = now.AddDays(minRetentionDays);
                if (retDate < minRetDate)
                {
                    retDate = minRetDate;
                    return true;
                }
            }

            if (retDate < MinValueUtc)
            {
                retDate = now;
                return true;
            }

            return false;
        }
    }
}
