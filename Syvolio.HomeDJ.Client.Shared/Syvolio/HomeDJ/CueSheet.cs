using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Syvolio.HomeDJ
{
    /// <summary>The file a cue track plays from.</summary>
    public class CueFile
    {
        public string Filename { get; set; }
    }

    /// <summary>A TRACK of a cue sheet; <see cref="StartTime"/> is its INDEX 01.</summary>
    public class CueTrack
    {
        public int TrackNumber { get; set; }
        public CueFile DataFile { get; set; }
        public TimeSpan StartTime { get; set; }
    }

    /// <summary>
    /// A cue sheet read from its text. The audio format of a disc image is kept in REM lines
    /// (REM BITRATE, REM BITS, REM SAMPLERATE).
    /// </summary>
    public class CueSheet
    {
        readonly string _text;

        public CueTrack[] Tracks { get; }
        public int Bitrate { get; }
        public int BitsPerSecond { get; }
        public int SampleRate { get; }

        public CueSheet(string text, char[] separators)
        {
            _text = text;
            var tracks = new List<CueTrack>();
            CueFile file = null;
            foreach (var raw in text.Split(separators, StringSplitOptions.RemoveEmptyEntries))
            {
                var line = raw.Trim();
                var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length < 2)
                    continue;
                switch (words[0].ToUpperInvariant())
                {
                    case "FILE":
                        int first = line.IndexOf('"'), last = line.LastIndexOf('"');
                        file = new CueFile { Filename = last > first ? line.Substring(first + 1, last - first - 1) : words[1] };
                        break;
                    case "TRACK":
                        tracks.Add(new CueTrack { TrackNumber = int.Parse(words[1], CultureInfo.InvariantCulture), DataFile = file });
                        break;
                    case "INDEX":
                        if (tracks.Count > 0 && words.Length > 2 && int.Parse(words[1], CultureInfo.InvariantCulture) == 1)
                            tracks[tracks.Count - 1].StartTime = ParseTime(words[2]);
                        break;
                    case "REM":
                        if (words.Length < 3)
                            break;
                        var key = words[1].ToUpperInvariant();
                        if (key == "BITRATE") Bitrate = int.Parse(words[2], CultureInfo.InvariantCulture);
                        else if (key == "BITS") BitsPerSecond = int.Parse(words[2], CultureInfo.InvariantCulture);
                        else if (key == "SAMPLERATE") SampleRate = int.Parse(words[2], CultureInfo.InvariantCulture);
                        break;
                }
            }
            Tracks = tracks.ToArray();
        }

        // mm:ss:ff, 75 frames a second
        static TimeSpan ParseTime(string value)
        {
            var parts = value.Split(':').Select(p => int.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            return TimeSpan.FromSeconds(parts[0] * 60 + parts[1] + parts[2] / 75.0);
        }

        /// <summary>Index in <see cref="Tracks"/> of the track that starts at <paramref name="start"/> (to the second), or -1.</summary>
        public int GetIndexByStartTime(TimeSpan start)
        {
            for (int i = 0; i < Tracks.Length; i++)
                if (Math.Abs((Tracks[i].StartTime - start).TotalSeconds) < 1)
                    return i;
            return -1;
        }

        public override string ToString()
        {
            return _text;
        }
    }
}
