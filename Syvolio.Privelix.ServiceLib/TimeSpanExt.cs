using System;
using System.Globalization;

namespace Syvolio.Privelix.ServiceLib
{
    public static class TimeSpanExt
    {
        /// <summary>Parses a time in ffmpeg's form, hh:mm:ss[.fraction], as the library stores cue start times.</summary>
        public static TimeSpan FromFFMpeg(this TimeSpan instance, string value)
        {
            return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
