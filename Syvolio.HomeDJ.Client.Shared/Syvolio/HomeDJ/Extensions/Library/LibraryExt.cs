/*
 * Client-side helpers for track data: two methods call library web-API controllers with the stored
 * token, and two fill a Track or ScanTrack from an ID3v2 tag. Create copies tag values onto the
 * track, falls back to folder names or "Unknown …" text when a tag field is empty, and works out
 * duration from optional CUE start and length values. It returns a bit set recording which fields
 * came from the tag itself; CreateScan calls Create, adds disc and MusicIp print details, and
 * stores that bit set as Rank.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Xml.Linq;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.Extensions;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Scan;

namespace Syvolio.HomeDJ.Extensions.Library
{
    public static class TrackExt
    {
        /// <summary>
        /// Category name passed to the info log calls.
        /// </summary>
        static string ClassName = "TrackExt";
        public static Track[] GetTracks(this Track instance)
        {
            try
            {
                using var api = new Syvolio.HomeDJ.Client.Shared.WebApiClient<Syvolio.Privelix.Client.Interfaces.ILibraryController>();
                Enterprise.Diagnostics.Logging.LogInfo(ClassName, "GetTracks",
                    $"API: GetTracks: '{instance.Artist}', '{instance.AlbumID}', '{instance.Album}', '{instance.Name}'");

                var ret = api.Api.GetTracks(StreamerSettings.Token, instance.Artist, instance.AlbumID, instance.Album, instance.Name);
                // Turns a failed result into an exception; the catch logs it and rethrows, so
                // callers still see the failure.
                ret.ThrowIfFailed();
                return ret.Value;
            }
            catch (Exception ex)
            {
                Enterprise.Diagnostics.Logging.LogError("Failed to call GetTracks. Error: " + ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Unlike GetTracks, any failure is logged and reported as null rather than thrown.
        /// </summary>
        public static ReplayGain? GetReplayGain(this TrackInMemDbItem track)
        {
            try
            {
                using var api = new Syvolio.HomeDJ.Client.Shared.WebApiClient<Syvolio.Privelix.Client.Interfaces.IRgController>();
                Enterprise.Diagnostics.Logging.LogInfo(ClassName, "GetReplayGain", $"API: GetReplayGain: {track.TrackId}");
                return api.Api.Get(StreamerSettings.Token, track.TrackId);
            }
            catch (Exception e)
            {
                Enterprise.Diagnostics.Logging.LogError(e.Message, e);
                return null;
            }
        }

        /// <summary>
        /// Return bits: 1 title, 2 artist, 4 album, 8 genre, 16 track number, 32 year, 64 MusicIp
        /// data; each is set only when the tag supplied that value.
        /// </summary>
        public static int Create(this Track track, bool useFolderStructureForTags, TagLib.Id3v2.Tag tag, string filePath, DateTime created, DateTime modified, string sourceFilePath, int bitrate, int totalMs, string CUEStartPos, string CUEDuration, long albumHash)
        {

            track.SetTrackIdFromPath(filePath);

            // Timestamps are whole seconds since 1 January 1990; earlier dates come out negative.
            track.Modified = (long)modified.Subtract(new DateTime(1990, 1, 1)).TotalSeconds;
            track.Added = (long)created.Subtract(new DateTime(1990, 1, 1)).TotalSeconds;
            track.Composer = tag.FirstComposer;
            if (track.Composer == null) track.Composer = string.Empty;

            var totalTime = totalMs;
            var trySetCuePos = TimeSpan.Zero;
            var tryCUEDuration = TimeSpan.Zero;
            // A string that does not parse leaves TimeSpan.Zero, which is treated as absent.
            TimeSpan.TryParse(CUEStartPos, out trySetCuePos);
            TimeSpan.TryParse(CUEDuration, out tryCUEDuration);
            if (trySetCuePos != TimeSpan.Zero || tryCUEDuration != TimeSpan.Zero)
            {
                // if tryCUEDuration == 0 then we need to calc totalMs - trySetCuePos
                if (tryCUEDuration == TimeSpan.Zero)
                {
                    TimeSpan timeSpanTotalTime = TimeSpan.FromMilliseconds(totalMs);
                    var tryNewCUEDuration = timeSpanTotalTime.Subtract(trySetCuePos);
                    totalTime = (int)tryNewCUEDuration.TotalMilliseconds;

                    timeSpanTotalTime = TimeSpan.FromMilliseconds(totalTime);
                    CUEDuration = timeSpanTotalTime.ToString();
                }
                else
                {
                    totalTime = (int)tryCUEDuration.TotalMilliseconds; // should be cuelength
                }
            }


            // Writes the computed millisecond length back into the caller's tag object.
            tag.Duration = totalTime.ToString();

            track.SourceFilePath = sourceFilePath;
            if (!String.IsNullOrEmpty(tag.FirstAlbumArtist))
            {
                track.Mood = tag.FirstAlbumArtist;
            }
            else
            {
                track.Mood = "";
            }

            // TAG_ART
            track.Orchestra = "";

            // TAG_PUBLISHER
            track.Publisher = "";

            int flags = 0;

            track.Name = tag.GetTitle();
            if (String.IsNullOrEmpty(track.Name))
            {
                // Title falls back to the trimmed file name without its extension.
                track.Name = Track.Trim(Path.GetFileNameWithoutExtension(track.SourceFilePath));
            }
            else
                flags |= 1;

            track.Album = tag.GetAlbumName();
            if (String.IsNullOrEmpty(track.Album))
            {
                // For "D:\Music\Artist\Album\01.mp3" the folder fallbacks give album "Album" and,
                // below, artist "Artist".
                if (useFolderStructureForTags) track.Album = Path.GetFileName(Path.GetDirectoryName(track.SourceFilePath));
                if (String.IsNullOrEmpty(track.Album)) track.Album = "Unknown Album";
            }
            else
                flags |= 4;

            track.Artist = tag.GetArtistName();
            if (String.IsNullOrEmpty(track.Artist))
            {
                if (useFolderStructureForTags) track.Artist = Track.Trim(Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(track.SourceFilePath))));
                if (String.IsNullOrEmpty(track.Artist)) track.Artist = "Unknown Artist";
            }
            else
                flags |= 2;

            track.Year = (int)tag.Year;
            if (track.Year != 0)
                flags |= 32;

            track.Genre = tag.GetGenre();
            if (String.IsNullOrEmpty(track.Genre))
            {
                track.Genre = "Unknown Genre";
            }
            else
                flags |= 8;

            track.TrackNumber = (int)tag.Track;
            if (track.TrackNumber != 0)
                flags |= 16;

            track.AlbumID = albumHash;

            // Length holds the disc number, with 0 (unset) stored as 1.
            if (tag.Disc == 0)
            {
                track.Length = 1;
            }
            else
            {
                track.Length = tag.Disc;
            }

            track.Duration = CUEDuration;
            if (track.Duration == null)
                track.Duration = string.Empty;

            track.StartTime = CUEStartPos;
            if (track.StartTime == null)
                track.StartTime = string.Empty;

            track.Bitrate = bitrate;
            track.Data = tag.MusicIpData != null ? tag.MusicIpData : string.Empty;
            if (track.Data == null) track.Data = string.Empty;

            if (!String.IsNullOrEmpty(track.Data))
                flags |= 64;

            track.FilePath = filePath;
            track.IsActive = true;
            track.PUID = !String.IsNullOrEmpty(tag.MusicIpId) ? tag.MusicIpId : string.Empty;
            if (track.PUID == null) track.PUID = string.Empty;
            // Integer division drops partial seconds: 210500 ms becomes 210.
            track.Seconds = totalTime / 1000;
            // Extension without its dot, lower-cased, so "Song.MP3" gives "mp3".
            track.Type = Path.GetExtension(track.SourceFilePath).Replace(".", "").ToLower();

            return flags;
        }

        public static ScanTrack CreateScan(this ScanTrack track, bool useFolderStructureForTags, TagLib.Id3v2.Tag tag, string filePath, DateTime created, DateTime modified, string sourceFilePath, int bitrate, int totalMs, string CUEStartPos, string CUEDuration, long albumHash)
        {
            var flags = track.Create(useFolderStructureForTags, tag, filePath, created, modified, sourceFilePath, bitrate, totalMs, CUEStartPos, CUEDuration, albumHash);

            track.DiskNumber = (int)tag.Disc;
            track.DiskCount = (int)tag.DiscCount;
            track.MusicIpPrint = tag.MusicIpPrint;
            // Rank starts from Create's bit set; 128 is added when a MusicIp print is present.
            track.Rank = flags;
            if (!string.IsNullOrEmpty(track.MusicIpPrint))
                track.Rank |= 128;

            return track;
        }
    }
}
