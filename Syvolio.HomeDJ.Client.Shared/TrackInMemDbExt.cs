/*
 * Resolves a track request either by decoding a self-contained encrypted descriptor or by querying
 * the HSrvClient service. The extension methods on TrackInMemDb2 ignore the instance and delegate
 * to private static methods that throw NotFoundException when nothing is found. When the artist is
 * "HASHED", the name holds the URL-encoded, encrypted descriptor and the album may carry a replay
 * gain override. The descriptor path also enriches the item from local catalog metadata when the
 * local file is known to LibraryStore.
 */
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Exceptions;
using System;
using System.Linq;
using System.ServiceModel;
using Privelix.LocalStorage;
using System.Web;
using Syvolio.HomeDJ.ServiceModel.Scan;
using Enterprise;
using Enterprise.Diagnostics;
using System.Net.Sockets;
using Syvolio.HomeDJ.ServiceModel.FileUploadContracts;
using Syvolio.HomeDJ.Client.UnEncrypted;
using Newtonsoft.Json;
using RestSharp;
using Syvolio.Privelix.RestClients;
using Syvolio.Privelix.Client.Interfaces;

namespace Syvolio.HomeDJ.Client.Shared
{
    public static class TrackInMemDbExtMethods
    {
        /// <summary>
        /// Delegates to the private overload, which already throws NotFoundException on a null
        /// path.
        /// </summary>
        public static  string GetFilePath(this TrackInMemDb2 instance,  Guid token, string artist, long  hash, string album, string name)
        {
            var path = GetFilePath(token, artist, hash, album, name);
            if (path == null)
            {
                throw new NotFoundException(string.Format("No tracks found for '{0}/{1}/{2}'", artist, album, name));
            }
            return path;
        }	

        public static  TrackInMemDbItem3 GetTrack(this TrackInMemDb2 instance, Guid token, string artist, long hash, string album, string name, bool notUsed
            )
        {
            var track = GetTrack(token, artist, hash, album, name);
            if (track == null)
            {
                throw new NotFoundException(string.Format("Track '{0}' not found.", name));
            }
            return track;
        }
        /// <summary>
        /// Source tag passed to every Logging.LogInfo call in this class.
        /// </summary>
        static string ClassName = "TrackInMemDbExtMethods";

        static  TrackInMemDbItem3 DecodeToTrackInMemDbItem(Guid token,  string enc, int? gain)
        {
            var trackItem = new TrackInMemDbItem3();

            enc = HttpUtility.UrlDecode(enc);
            var decrypted = new Crypto(Class1.SecStream).DecryptFromBase64(enc);
            var splits = decrypted.Split(new string[] { "@SEP@" }, StringSplitOptions.None);
            var localFile = splits[0];
            var remoteFile = splits[1];
            var start = splits[2];
            var duration = splits[3];
            long trackId =  Int64.Parse(splits[4]);
            var seconds = Int32.Parse(splits[5]);
            var sourceBitrate = Int32.Parse(splits[6]);
            var seekable = true;
            // Seekable stays true with eight or fewer fields, but a ninth field that fails
            // bool.TryParse sets it to false, because TryParse writes false on failure.
            if(splits.Length > 8)
            {
                bool.TryParse(splits[8], out seekable);
            }

            try
            {
                // A replay gain field of "NULL", empty or unparseable leaves ReplayGainVolume
                // unset; parse errors are swallowed.
                if (splits.Length > 7 && splits[7] != "NULL" && !string.IsNullOrEmpty(splits[7]))
                {
                    trackItem.ReplayGainVolume = int.Parse(splits[7]);
                }
            }
            catch { }

            // An explicit gain always wins over the descriptor's field, so gain -3 with field "5"
            // yields -3.
            if (gain.HasValue)
            {
                trackItem.ReplayGainVolume = gain.Value;
            }


            Logging.LogInfo(ClassName, "DecodeToTrackInMemDbItem", string.Format("localFile: {0}", localFile));
            Logging.LogInfo(ClassName, "DecodeToTrackInMemDbItem", string.Format("remoteFile: {0}", remoteFile));
            Logging.LogInfo(ClassName, "DecodeToTrackInMemDbItem", string.Format("start: {0}", start));
            Logging.LogInfo(ClassName, "DecodeToTrackInMemDbItem", string.Format("duration: {0}", duration));
            Logging.LogInfo(ClassName, "DecodeToTrackInMemDbItem", string.Format("trackId: {0}", trackId));
            Logging.LogInfo(ClassName, "DecodeToTrackInMemDbItem", string.Format("seconds: {0}", seconds));
            Logging.LogInfo(ClassName, "DecodeToTrackInMemDbItem", string.Format("sourceBitrate: {0}", sourceBitrate));
            Logging.LogInfo(ClassName, "DecodeToTrackInMemDbItem", string.Format("maxVolume: {0}", trackItem.ReplayGainVolume));
            Logging.LogInfo(ClassName, "DecodeToTrackInMemDbItem", string.Format("seekable: {0}", seekable));

            // Catalog metadata only fills album, artist, genre and name; when it is missing or
            // fails to deserialize, a warning is logged and the item is still returned without
            // them.
            if (!string.IsNullOrEmpty(localFile))
            {
                var file = global::Privelix.LocalStorage.LibraryStore.Current.Find(localFile);
                var scanTrackJson = file?.Metadata;
                if (scanTrackJson != null)
                {
                    try
                    {
                        var scanTrack = JsonConvert.DeserializeObject<ScanTrack>(scanTrackJson);
                        trackItem.AlbumHash = scanTrack.AlbumID;
                        trackItem.AlbumName = scanTrack.Album;
                        trackItem.ArtistName = scanTrack.Artist;
                        trackItem.Genre = scanTrack.Genre;
                        trackItem.Name = scanTrack.Name;
                    }
                    catch (Exception ex)
                    {
                        Logging.LogWarn("Failed to read catalog metadata for source: " + remoteFile + " Error: " + ex.Message);
                    }
                }
                else
                {
                    Logging.LogWarn("Catalog metadata not found for source: " + remoteFile);
                }
            }

            // These fields come from the descriptor alone and are set after the catalog step, so
            // metadata never overrides them.
            trackItem.TrackId = trackId;
            trackItem.StartTime = start;
            trackItem.Duration = duration;
            trackItem.SourceFilePath = remoteFile;
            trackItem.Seconds = seconds;
            trackItem.Bitrate = sourceBitrate;
            trackItem.Seekable = seekable;
            return trackItem;
        }
        /// <summary>
        /// For "HASHED" requests, an album that parses as an integer is passed as the gain override
        /// (album "0" forces gain 0); otherwise null is passed so the descriptor's own gain is
        /// kept.
        /// </summary>
        static TrackInMemDbItem3 GetTrack(Guid token, string artist, long hash, string album, string name)
        {
            Logging.LogInfo(ClassName, "GetTrack", string.Format("GetTrack: '{0}', {1}, '{2}', '{3}'", artist, hash, album, name));
            int replayGain = 0;
            if (artist == "HASHED")
            {
                if(int.TryParse(album, out replayGain))
                    return DecodeToTrackInMemDbItem(token, name, replayGain);
                else
                    return DecodeToTrackInMemDbItem(token, name, null);
            }

            // Only the first match is used when the service returns several tracks.
            var track = HSrvClient.getTracks(token.ToString(), artist, hash, album, name)
                .FirstOrDefault();
            if (track != null)
            {
                TrackInMemDbItem3 item = new TrackInMemDbItem3();
                item.AlbumHash = track.AlbumID;
                item.AlbumName = track.Album;
                item.Bitrate = track.Bitrate;
                item.ArtistName = track.Artist;
                item.Duration = track.Duration;
                item.Name = track.Name;
                item.Seconds = track.Seconds;
                item.StartTime = track.StartTime;
                item.TrackId = track.TrackID;
                item.SourceFilePath = track.SourceFilePath;
                item.Genre = track.Genre;
                // On this path replayGain is still its initial 0, because the album parse runs
                // only for "HASHED" requests.
                item.ReplayGainVolume = replayGain;
                return item;
            }
            throw new NotFoundException(string.Format("Track '{0}' not found.", name));
        }
        
       

        static string GetFilePath( Guid token, string artist, long hash, string album, string name)
        {
            var path =  HSrvClient.GetFilePath(token, artist, hash, album, name);
            if (path == null)
            {
                throw new NotFoundException(string.Format("No tracks found for '{0}/{1}/{2}'", artist, album, name));
            }
            return path;
        }

        /// <summary>
        /// Unlike the other overloads this returns the service's TrackInMemDbItem2 as is, with no
        /// mapping.
        /// </summary>
        public static TrackInMemDbItem2 GetTrack(this TrackInMemDb2 instance, Guid token, long trackId)
        {
            var track = HSrvClient.GetTrackInMemDbItem(token, trackId);
            if (track == null)
            {
                throw new NotFoundException(string.Format("Track {0} not found.", trackId));
                
            }
            return track;
            
        }
    }
}
