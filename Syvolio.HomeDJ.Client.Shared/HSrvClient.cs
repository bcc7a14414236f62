/*
 * Static, synchronous wrappers around the home-server web API. Each method opens a fresh
 * WebApiClient for one controller interface in a using block, makes one call, then disposes the
 * client. Most methods run in a retry loop that sleeps on the calling thread between attempts and
 * rethrows the last error once attempts run out, so a caller can block for half a minute or longer
 * against an unreachable server. checkIp, GetFilePath and IsBatchRunningStrict make a single
 * attempt, while checkServerIdConnection, isBatchRunning and UploadTrackEnd return a fallback
 * value instead of throwing. The only shared state is the path cache used by GetFilePath, which
 * several threads may reach at once.
 */
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Exceptions;
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using RestSharp;
using Syvolio.Privelix.Client.Interfaces;
using Syvolio.HomeDJ.Configuration;
using Enterprise.Diagnostics;
using Enterprise.Net;
using Syvolio.HomeDJ.Client.UnEncrypted;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using Syvolio.HomeDJ.Client.Shared.Extensions;
using Syvolio.HomeDJ.Extensions.Library;


namespace Syvolio.HomeDJ.Client.Shared
{
    public class HSrvClient
    {
        /// <summary>
        /// Used as the source tag in the Logging calls that take a class and method name.
        /// </summary>
        static string ClassName = "HSrvClient";
        /// <summary>
        /// Maps a key built from artist, album hash, album and track name to a resolved path
        /// string. Entries are added but never removed here, and every access locks the dictionary
        /// itself because it is static and shared by all callers.
        /// </summary>
        private static Dictionary<string, object> _cache = new Dictionary<string, object>();
        public static string getLatestVersion()
        {
            // This retry pattern recurs below. count is tested before it is incremented, so
            // failures 1 through 11 each sleep 3 s and the 12th rethrows. That gives 12 attempts
            // and about 33 s of sleep before the original exception reaches the caller.
            var count = 0;
            while (true)
            {
                try
                {
                    using (var client = new WebApiClient<IUtilsController>())
                    {
                        var version = client.Api.GetLatestVersion();
                        // The server signals failure with the literal string "ERROR". Turning it
                        // into an exception routes it through the retry loop instead of returning
                        // it to the caller as a version.
                        if (version == "ERROR")
                            throw new System.IO.InvalidDataException("Failed to get latest version");
                        return version;
                    }
                }
                catch
                {
                    if (count++ > 10)
                        throw;
                    else
                        Thread.Sleep(3000);
                }
            }
        }
        public static bool checkIp(string ip, int port)
        {
            // With relay forced, direct reachability is reported as false without contacting the
            // server.
            if (StreamerSettings.ForceRelay)
                return false;
            try
            {
                using (var client = new WebApiClient<IUtilsController>())
                {
                    bool? b = client.Api.CheckIp(ip, port);
                    // A null answer counts as unreachable; only an explicit true returns true.
                    return b != null && b == true; 
                }
            }
            catch { }
            // Single attempt: any exception from the call is swallowed above and ends here as
            // unreachable.
            return false;
        }
        public static ushort relayGetBestServer()
        {
            var count = 0;
            while (true)
            {
                try
                {
                    using (var client = new WebApiClient<IUtilsController>())
                    {
                        return client.Api.RelayGetBestServer();
                    }
                }
                catch
                {
                    if (count++ > 10)
                        throw;
                    else
                        Thread.Sleep(3000);
                }
            }
        }
        public static string GetFilePath(Guid token, string artist, long albumHash, string album, string name)
        {
            string path = null;
            const string Format = "{0}_{1}_{2}_{3}";
            // The key joins the four parts with underscores. The token is not part of it, so a
            // path cached during a call with one token is returned to later calls with any token.
            var key = string.Format(Format, artist, albumHash, album, name);
            // The lock covers only the lookup, not the network call, so two threads that miss on
            // the same key can both fetch. The ContainsKey test before Add keeps the second thread
            // from throwing on a duplicate key.
            lock (_cache)
            {
                if (_cache.ContainsKey(key))
                {
                    path = _cache[key] as string;
                    Logging.LogInfo($"Found cached value for key: '{key}'. Value has { path?.Length ?? -1} items");
                }
            }
            if (path == null)
            {
                using (var client = new WebApiClient<ILibraryController>())
                {
                    Logging.LogInfo($"Getting tracks for artist: {artist}, album: {album}, title: {name}");
                    var result = client.Api.GetFilePath(token, artist, albumHash, album, name);
                    // ThrowIfFailed turns a failed server result into an exception that propagates
                    // to the caller; unlike most methods here, there is no retry.
                    result.ThrowIfFailed();
                    // Only non-empty paths are cached. A null or empty value is therefore asked of
                    // the server again on the next call, and this call returns null.
                    if (!string.IsNullOrEmpty(result.Value))
                    {
                        path = result.Value;
                        Logging.LogInfo($"Found tracks for: '{artist}/{album}'. Value has { path?.Length ?? -1} items");
                        lock (_cache)
                        {
                            if (!_cache.ContainsKey(key))
                                _cache.Add(key, path);
                        }
                    }
                    else
                        Logging.LogWarn($"No files found for '{artist}/{album}");
                }
            }
            return path;
        }
        public static Track[] getTracks(string token, string artist, long albumHash, string album, string name)
        {
            var count = 0;
            while (true)
            {
                try
                {
                    // Builds a Track from the search fields and delegates to its GetTracks
                    // extension; any exception it throws is retried below.
                    return new Track
                    {
                        Artist = artist,
                        AlbumID = albumHash,
                        Album = album,
                        Name = name
                    }.GetTracks();
                }
                catch (InvalidTokenException)
                {
                    // An invalid token will not succeed on a retry, so it is rethrown at once
                    // instead of waiting through the loop.
                    throw;
                }
                catch
                {
                    if (count++ > 10)
                        throw;
                    else
                        Thread.Sleep(3000);
                }
            }
        }
        public static int webSocketGetBestServer()
        {
            int status = 0;
            var count = 0;
            while (true)
            {
                try
                {
                    using (var client = new WebApiClient<IUtilsController>())
                    {
                        Logging.LogInfo(ClassName,"webSocketGetBestServer", "Getting avaialble port for web sockets");
                        status = client.Api.WebSocketGetBestServer();
                        // Leaves the loop with the server's value; this is the only way to reach
                        // the return after the loop.
                        break;
                    }
                }
                catch
                {
                    if (count++ > 10)
                        throw;
                    else
                        Thread.Sleep(3000);
                }
            }
            return status;
        }
        public static int checkServerIdConnection(string serverId, string gatewayIp, string localIp, string hostName)
        {
            int status = 0;
            var count = 0;
            while (true)
            {
                try
                {
                    using (var client = new WebApiClient<IUtilsController>())
                    {
                        var result =
                            client.Api.CheckServerIdConnection(serverId, gatewayIp, localIp, hostName);
                        // A negative result is the server's failure signal and is retried like a
                        // transport error.
                        if (result < 0)
                            throw new System.IO.InvalidDataException("Failed to check server connection.");
                        // When relay is forced, status 1 is reported as 0; other values pass
                        // through unchanged.
                        if (StreamerSettings.ForceRelay && result == 1)
                            result = 0;
                        return result;
                    }
                }
                catch (Exception exc)
                {
                    Logging.LogWarn(exc.Message);
                    // Retry connection to check for change.
                    if (count++ > 10)
                    {
                        // After 12 failed attempts the error is logged and 0 is returned rather
                        // than thrown. Callers therefore see the same value as a server-reported
                        // 0.
                        Logging.LogError(exc.Message, exc);
                        return 0;
                    }
                    else
                        Thread.Sleep(3000);
                }
            }
        }
        public static bool ping(string token)
        {
            var count = 0;
            while (true)
            {
                try
                {
                    using (var client = new WebApiClient<IUtilsController>())
                    {
                        return client.Api.Ping(token);                        
                    }
                }
                catch
                {
                    if (count++ > 10)
                        throw;
                    else
                        Thread.Sleep(3000);
                }
            }
        }
        public static string publishPlaylists(string userName,M3U[] playlists)
        {
            var count = 0;
            while (true)
            {
                try
                {
                    // Publish is an extension on the argument object, and any exception from it is
                    // retried with the same 12-attempt pattern.
                    return new PublishPlaylistsArgs
                    {
                        UserName = userName,
                        Playlists = playlists
                    }.Publish();
                }
                catch
                {
                    if (count++ > 10)
                        throw;
                    else
                        Thread.Sleep(3000);
                }
            }
        }
        public static string uploadPlaylists(string userName, bool iTunes, string data, int offset)
        {
            var count = 0;
            while (true)
            {
                try
                {
                    using (var client = new WebApiClient<IPlaylistController>())
                    {
                        // The iTunes flag only selects the endpoint; both endpoints receive the
                        // same user name, data chunk and offset.
                        if (iTunes)
                        {
                            return client.Api.UploadiTunesPlaylists(new UploadPlaylistsArgs
                            {
                                UserName = userName,
                                Data = data,
                                Offset = offset
                            });
                        }
                        else
                        {
                            return client.Api.UploadPlaylists(new UploadPlaylistsArgs
                            {
                                UserName = userName,
                                Data = data,
                                Offset = offset
                            });
                        }
                    }
                }
                catch
                {
                    if (count++ > 10)
                        throw;
                    else
                        Thread.Sleep(3000);
                }
            }
        }
        public static string getPlaylists(Guid token, long changed)
        {
            var count = 0;
            while (true)
            {
                try
                {
                    using (var client = new WebApiClient<IPlaylistController>())
                    {
                        return client.Api.GetPlaylists(token, changed);                        
                    }
                }
                catch
                {
                    if (count++ > 10)
                        throw;
                    else
                        Thread.Sleep(3000);
                }
            }
        }
        public static PlaylistItem[] getPlaylistDetails(string enc)
        {
            var count = 0;
            while (true)
            {
                try
                {
                    using (var client = new WebApiClient<IPlaylistController>())
                    {
                        return client.Api.GetPlaylistDetails(enc);
                    }
                }
                catch
                {
                    if (count++ > 10)
                        throw;
                    else
                        Thread.Sleep(3000);
                }
            }
        }
        public static string getUsers(Guid token)
        {
            var count = 0;
            while (true)
            {
                try
                {
                    using (var client = new WebApiClient<ISecurityController>())
                    {
                        return client.Api.GetUsers(token);                     
                    }
                }
                catch
                {
                    if (count++ > 10)
                        throw;
                    else
                        Thread.Sleep(3000);
                }
            }
        }
        public static string updateUser(Guid token, string enc)
        {
            var count = 0;
            while (true)
            {
                try
                {
                    using (var client = new WebApiClient<ISecurityController>())
                    {
                        return client.Api.UpdateUser(token, enc);                        
                    }
                }
                catch
                {
                    if (count++ > 10)
                        throw;
                    else
                        Thread.Sleep(3000);
                }
            }
        }
        public static string deleteUser(Guid token, string enc)
        {
            var count = 0;
            while (true)
            {
                try
                {
                    using (var client = new WebApiClient<ISecurityController>())
                    {
                        return client.Api.DeleteUser(token, enc);                     
                    }
                }
                catch
                {
                    if (count++ > 10)
                        throw;
                    else
                        Thread.Sleep(3000);
                }
            }
        }
        public static TrackInMemDb2 getTrackInMemDb2(Guid token, string batchId, int offset, int limit)
        {
            var count = 0;
            while (true)
            {
                try
                {
                    using (var client = new WebApiClient<ILibraryController>())
                    {
                        var result = client.Api.GetTrackInMemDb(token, batchId, offset, limit);
                        // Failed results become exceptions here, so they are retried exactly like
                        // transport errors.
                        result.ThrowIfFailed();
                        return result.Value;
                    }
                }
                catch
                {
                    if (count++ > 10)
                        throw;
                    else
                        Thread.Sleep(3000);
                }
            }

        }
        public static TrackInMemDbItem2 GetTrackInMemDbItem(Guid token, long trackId)
        {
            var count = 0;
            while (true)
            {
                try
                {
                    using (var client = new WebApiClient<ILibraryController>())
                    {
                        var result = client.Api.GetTrackInMemDbItem(token, trackId); 
                        // As above, a failed result is thrown so the loop retries it instead of
                        // returning an empty Value.
                        result.ThrowIfFailed();
                        return result.Value;
                    }
                }
                catch
                {
                    if (count++ > 10)
                        throw;
                    else
                        Thread.Sleep(3000);
                }
            }
        }
        public static int getSongCount(string userName)
        {
            var count = 0;
            while (true)
            {
                try
                {
                    using (var client = new WebApiClient<ILibraryController>())
                    {
                        // Sends StreamerSettings.UserName, encrypted with a Crypto built from
                        // Class1.Sec2 and Base64-encoded, and casts the returned count to int.
                        return (int)client.Api.GetSongCount(new Crypto(Class1.Sec2).EncryptToBase64(StreamerSettings.UserName));
                    }
                }
                catch
                {
                    if (count++ > 10)
                        throw;
                    else
                        Thread.Sleep(3000);
                }
            }

        }
        /// <summary>
        /// Makes one attempt with no retry. A null server answer becomes an IOException so callers
        /// can tell an unknown state from false, and exceptions from the call itself propagate.
        /// Like isBatchRunning, it encrypts with Class1.Sec1, whereas getSongCount uses Sec2.
        /// </summary>
        public static bool IsBatchRunningStrict()
        {
            using (var client = new WebApiClient<IUtilsController>())
            {
                var response = client.Api.IsBatchRunning(new Crypto(Class1.Sec1).EncryptToBase64(StreamerSettings.UserName));
                if (response == null)
                    throw new IOException("Unable to confirm server batch state; synchronization remains pending.");
                return response.GetValueOrDefault();
            }
        }

        /// <summary>
        /// The tolerant variant for long waits: a null answer or an error is retried after a
        /// one-minute sleep. onRetry, when given, receives the retry number before each sleep.
        /// </summary>
        public static bool isBatchRunning(Action<int> onRetry = null)
        {
            int count = 0;
            while (true)
            {
                try
                {
                    using (var client = new WebApiClient<IUtilsController>())
                    {
                        var result =
                            client.Api.IsBatchRunning(new Crypto(Class1.Sec1).EncryptToBase64(StreamerSettings.UserName));
                        if (result == null)
                            throw new Exception("Failed to get status of the batch");
                        return result.Value;
                    }
                }
                catch (Exception exc)
                {
                    // count is tested before it is incremented, so failures 1 to 15 are retried
                    // with onRetry getting 1 to 15, and the 16th returns false. After roughly 15
                    // minutes of sleep, a false here can mean either that no batch is running or
                    // that no answer came.
                    if (count++ < 15)
                    {
                        Logging.LogWarn(string.Format("Server batch status check failed; retry {0}/15. {1}", count, exc.Message));
                        onRetry?.Invoke(count);
                        Thread.Sleep(new TimeSpan(0, 1, 0));
                    }
                    else
                    {
                        Logging.LogError(exc.Message, exc);
                        return false;
                    }
                }
            }

        }
        public static void LogUploadMessage(string method, string fileName, string start, string duration, string message, string errorStack = null)
        {
            // The error flag reaches the worker as Item5; when it is set, the local info log is
            // skipped and only the server entry is written.
            bool hasError = errorStack != null;
            var fullMessage = message;
            if (errorStack != null)
                fullMessage += " - " + errorStack;

            // A new thread per call keeps the caller from waiting on the network. Threads created
            // this way are foreground by default, so pending ones can keep the process alive until
            // their call ends. The server gets the method name, " : ", the message and any error
            // stack as one string, while the local log gets the bare message.
            new Thread((state) =>
            {
                try
                {
                    var inState = state as Tuple<string, string, string, string, bool>;
                    if (!inState.Item5)
                        Logging.LogInfo(ClassName,"LogUploadMessage", message);
                    using (var client = new WebApiClient<ILogController>())
                    {
                        client.Api.LogUploadMessage(StreamerSettings.UserName, inState.Item1, inState.Item2, inState.Item3, inState.Item4, inState.Item5);
                    }
                }
                catch(Exception exc2)
                {
                    // Failures are only logged locally; the caller has already returned and never
                    // sees them.
                    Logging.LogError(exc2.Message, exc2);
                }
            }).Start(new Tuple<string, string, string, string, bool>(fileName, start, duration, method+" : "+fullMessage, hasError));
        }

        public static string UploadTrackEnd(StreamFileInfo fileInfo)
        {
            // Seeded with a non-empty value so the loop runs at least once. An empty or null reply
            // from the server means success and ends the loop.
            string result = "try one";
            int max = 60;
            while (!string.IsNullOrEmpty(result))
            {
                try
                {
                    using (var client = new WebApiClient<IUploadController>())
                    {
                        result = client.Api.UploadTrackEnd(fileInfo);
                    }
                }
                catch(Exception exc)
                {
                    // An exception's message is kept as the result, so the attempt counts as
                    // failed and, if attempts run out, that text is returned.
                    result = exc.Message;
                }
                if (string.IsNullOrEmpty(result))
                    break;
                // max is tested before it is decremented, so the first 60 failures each sleep 2 s
                // and the 61st breaks out. That allows up to 61 attempts over about 120 s, after
                // which the last error string is returned.
                if (max-- == 0)
                    break ;
                Thread.Sleep(2000);
            }
            return result;
        }
    }
}
