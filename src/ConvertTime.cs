/*
 * Converts a DateTime to whole seconds since the Unix epoch.
 */
using System;

namespace TorlaTo
{
    public class ConvertTime
    {
        /// <summary>
        /// 时间转为UNIX时间戳（秒）
        /// </summary>
        public static long To_time_t(DateTime time)
        {
            // Local and Unspecified kinds are shifted to UTC first, and the long cast drops any
            // fractional second.
            return (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
}
