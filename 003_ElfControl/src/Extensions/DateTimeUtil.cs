using System;

namespace ElfControl.Extensions
{
    public static class DateTimeUtil
    {
        /// <summary>
        /// Unix time stamp in seconds.
        /// </summary>
        public static long DateTimeToTimeStamp(DateTime time)
        {
            return new DateTimeOffset(time).ToUnixTimeSeconds();
        }
    }
}
