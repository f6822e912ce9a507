using System;

namespace BraraNo.Shared.Helpers.DateTimeExtensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// True when the time lies five minutes or more in the past. A time never set
        /// (DateTime.MinValue) counts as past.
        /// </summary>
        public static bool FiveMinutesAgo(this DateTime value)
        {
            return value <= DateTime.Now.AddMinutes(-5);
        }
    }
}
