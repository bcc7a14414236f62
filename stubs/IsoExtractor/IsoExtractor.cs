// Stand-in for the SACD ISO extractor, which no served package provides. Stored cue sheets are read;
// reading the track list of an SACD disc image or extracting a track is not available here and
// fails with NotSupportedException, so the callers report the track as failed and go on.
using System;
using System.Diagnostics;

namespace Syvolio.HomeDJ
{
    public static class IsoExtractor
    {
        /// <summary>Track list of an SACD disc image (not available in this build).</summary>
        public static CueSheet GetIsoCue(string isoPath, out int trackCount)
        {
            throw new NotSupportedException("Reading SACD disc images is not available: " + isoPath);
        }

        /// <summary>A cue sheet stored by <see cref="GetIsoCue"/>.</summary>
        public static CueSheet ReadStoredCue(string cue)
        {
            return new CueSheet(cue, new[] { '\n' });
        }

        /// <summary>Extracts one track of an SACD disc image (not available in this build).</summary>
        public static void Extract(string isoPath, string outPath, int trackNumber, bool dsf, ProcessPriorityClass priority)
        {
            throw new NotSupportedException("Extracting tracks from SACD disc images is not available: " + isoPath);
        }
    }
}
