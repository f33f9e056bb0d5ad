using System;

namespace Utilizr.Conversion
{
    public static class UnixTime
    {
        /// <summary>
        /// Seconds since 1970-01-01 UTC. The kind says how the value is to be read when its own
        /// Kind is unspecified.
        /// </summary>
        public static long ToUnixTimestamp(this DateTime dateTime, DateTimeKind kind = DateTimeKind.Utc)
        {
            if (dateTime.Kind == DateTimeKind.Unspecified)
                dateTime = DateTime.SpecifyKind(dateTime, kind);

            return new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds();
        }

        public static DateTime ToDateTime(this long unixTimestamp, DateTimeKind kind)
        {
            var utc = DateTimeOffset.FromUnixTimeSeconds(unixTimestamp).UtcDateTime;
            return kind == DateTimeKind.Local ? utc.ToLocalTime() : utc;
        }
    }
}
