using System;

namespace TelbeLia.Utilities
{
    public static class TransferStatistics
    {
        // The longest time shown, 99:59:59.
        private const double MaxSeconds = 359999;

        public static string ToTimeLeftStr(TimeSpan time)
        {
            if (time.TotalSeconds > MaxSeconds)
                time = TimeSpan.FromSeconds(MaxSeconds);
            return string.Format("{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
        }

        // The time the rest takes at the average rate since start; zero before the first byte.
        public static TimeSpan TimeLeft(DateTime start, DateTime now, ulong bytesDone, ulong bytesTotal)
        {
            if (bytesDone == 0 || bytesDone >= bytesTotal)
                return TimeSpan.Zero;
            double seconds = now.Subtract(start).TotalSeconds * (bytesTotal - bytesDone) / bytesDone;
            return TimeSpan.FromSeconds(Math.Min(seconds, MaxSeconds));
        }

        // Bytes a second between the two samples; 0 when no time passed or the count went back.
        public static ulong TransferRatePerSec(DateTime from, DateTime to, ulong bytesBefore, ulong bytesNow)
        {
            double seconds = to.Subtract(from).TotalSeconds;
            if (seconds <= 0 || bytesNow < bytesBefore)
                return 0;
            return (ulong)((bytesNow - bytesBefore) / seconds);
        }
    }
}
