/*
 * Reconciles stored ReplayGain values for library tracks with their audio sources and the server,
 * one album at a time. Run first checks whether a server import is active and defers if so;
 * otherwise it fetches the server's list of tracks awaiting scan. It then groups tracks into
 * albums and restores each track's values from the local repository, the server or file tags,
 * running album analysis when any are still missing. Values that need syncing are seeded to the
 * server in one save per album and confirmed by reading them back, with the static serverTracks
 * cache shared between these steps and progress written to scanner settings.
 */
using Enterprise;
using Enterprise.Diagnostics;
using Privelix.LocalStorage;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Text;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Rg;
using Syvolio.HomeDJ.ServiceModel.Scan;
using Syvolio.Privelix.Client.Interfaces;

namespace Syvolio.HomeDJ.ReplayGainProcessor;

internal static class ReplayGainReconciler
{
    /// <summary>
    /// Returns true only when every album was handled without a failure or an unconfirmed server
    /// sync; false also means deferred or cancelled.
    /// </summary>
    public static bool Run(bool auditServer)
    {
        if (!StreamerSettings.EnableReplayGainScan || ScanFile.IsRunning)
            return false;
        var repository = new ReplayGainRepository();
        int total = repository.TotalTracks();
        var completed = repository.CompleteTrackIds();
        string? lastProgress = null;
        var nextProgress = DateTime.MinValue;
        // The first call always writes, because lastProgress is null and nextProgress is
        // DateTime.MinValue.
        SaveProgress();

        var items = repository.Tracks().Select(track => new Item(track,
            JsonConvert.DeserializeObject<ScanTrack>(track.Metadata)!)).ToArray();
        using WebApiClient<IRgController> client = new();
        // Encrypted server ID, sent as the SID of seed saves and used to ask which tracks the
        // server still needs.
        string server = new Crypto(Class1.Sec1).EncryptToBase64(StreamerSettings.ServerID);

        HashSet<long> pending = new();
        // serverTracks is static, so it is emptied here to stop server matches from a previous run
        // leaking into this one.
        serverTracks.Clear();
        bool importing = true;
        // The server is only queried when local state suggests unfinished work; otherwise
        // importing stays true and this run makes no server lookups or seeds.
        bool hintedImporting = completed.Count < total || repository.HasPendingSync();
        try
        {
            if (hintedImporting)
                importing = HSrvClient.IsBatchRunningStrict();
            if (hintedImporting && importing)
            {
                Logging.LogInfo("ReplayGain is deferred until the active server import finishes.");
                return false;
            }
            if (!importing)
            {
                // Server track IDs the server reports as still needing a scan, checked later to
                // force a resync of locally complete tracks.
                foreach (var rg in client.Api.GetNextToScan(server) ?? [])
                    pending.Add(rg.TrackId);
            }
        }
        catch (Exception ex)
        {
            serverTracks.Clear();
            Logging.LogWarn("ReplayGain server reconciliation will retry on the next run: " + ex.Message);
            return false;
        }
        // Tracks without a real album ID (0 or -1) are grouped by folder plus album name, so
        // same-named albums in different folders stay apart. Sorting on a false-first bool puts
        // fully completed albums ahead of those with missing tracks.
        var albums = items
            .GroupBy(item => (item.Metadata.AlbumID is 0 or -1)
                ? Path.GetDirectoryName(item.Track.SourcePath) + ":" + item.Metadata.Album
                : item.Metadata.AlbumID + ":" + item.Metadata.Album)
            .OrderBy(album => !album.All(item => completed.Contains(item.Track.Id)))
            .ToArray();
        // Always true here, since the case where importing was hinted and confirmed has already
        // returned.
        bool authoritative = !hintedImporting || !importing;

        foreach (var group in albums)
        {
            if (!StreamerSettings.EnableReplayGainScan || ScanFile.IsRunning)
                return false;
            try
            {
            var group_info = group.ToArray();
            // The file length and last-write ticks of each distinct source path, compared ignoring
            // case; they feed the signature and detect changes during work.
            var stamps = group_info.Select(item => item.Track.SourcePath)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToDictionary(path => path, Stamp, StringComparer.OrdinalIgnoreCase);
            // A worked entry is "42:1048576:<ticks>:0:215.3" per track, sorted by track ID, so any
            // change to a file, offset, duration or membership yields a new hash and the stored
            // values stop matching.
            string signature = group.Key + "|" + string.Join("|", group_info
                .OrderBy(item => item.Track.Id)
                .Select(item => FormattableString.Invariant($"{item.Track.Id}:{stamps[item.Track.SourcePath].Length}:{stamps[item.Track.SourcePath].LastWriteTimeUtc}:{item.Track.Start:R}:{item.Track.Duration:R}")));
            string source_signature = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(signature)));
            bool missing = false;
            var gains = new Dictionary<long, ReplayGainValues>();
            // A track is flagged when it starts past zero, has a metadata start time, or shares a
            // source key with another track of the album.
            AlbumAudioTrack[] inputs = group_info.Select(item => new AlbumAudioTrack(item.Track,
                item.Track.Start > 0 || !string.IsNullOrEmpty(item.Metadata.StartTime) || group_info.Count(other =>
                LocalDatabase.SourceKey(other.Track.SourcePath) == LocalDatabase.SourceKey(item.Track.SourcePath)) > 1)).ToArray();
            foreach (var item in group_info)
            {
                if (!StreamerSettings.EnableReplayGainScan || ScanFile.IsRunning)
                    return false;
                var stamp = stamps[item.Track.SourcePath];
                // Returns stored values only if they match the current stamp and signature;
                // anything else is treated as not yet complete.
                var local = repository.Read(item.Track, stamp.Length, stamp.LastWriteTimeUtc, source_signature);
                if (local?.Complete != true)
                {
                    completed.Remove(item.Track.Id);
                    ServiceModel.ReplayGain? remote = null;
                    if (!importing)
                    {
                        var server_track = item.Track.ServerId ?? GetServer(item)?.TrackId;
                        if (server_track.HasValue)
                            remote = client.Api.Get(StreamerSettings.Token, server_track.Value);
                    }
                    bool complete = remote is not null && remote.IsComplete &&
                        float.IsFinite(remote.Gain) && float.IsFinite(remote.MaxVolume);
                    // Server values are preferred; the file's own tags are read only when the
                    // server has no complete, finite result.
                    local = complete
                        ? new ReplayGainValues(remote!.Gain, remote.MaxVolume, false, false)
                        : AlbumReplayGainAnalyzer.ReadTags(inputs.First(track => track.Track.Id == item.Track.Id));
                    if (local.Complete)
                    {
                        var current = Stamp(item.Track.SourcePath);
                        // The source is stamped again before saving, so values are never stored
                        // against a file that changed mid-read.
                        if (current != stamp) throw new IOException("Source changed while restoring ReplayGain.");
                        repository.Save(item.Track, stamp.Length, stamp.LastWriteTimeUtc, source_signature, local);
                        if (complete)
                        {
                            // Tag-derived values are floored before the comparison, because the
                            // server holds the whole-number values that seeding writes.
                            bool exact = remote!.Gain == (local.AlbumFromTags ? Math.Floor(local.AlbumGainDb!.Value) : local.AlbumGainDb!.Value) &&
                                remote.MaxVolume == (local.TrackFromTags ? Math.Floor(local.TrackGainDb!.Value) : local.TrackGainDb!.Value);
                            if (exact)
                            {
                                repository.Synced(item.Track.Id, local);
                                local = local with { NeedsServerSync = false };
                            }
                        }
                        completed.Add(item.Track.Id);
                    }
                    SaveProgress();
                }
                gains[item.Track.Id] = local;
                if (!local.Complete) missing = true;
                else if (!importing)
                {
                    // A locally complete track still needs a resync when the server lists it as
                    // pending.
                    if (item.Track.ServerId is { } server_track_id && pending.Contains(server_track_id))
                    {
                        gains[item.Track.Id] = local with { NeedsServerSync = true };
                        repository.Pending(item.Track.Id);
                    }
                }
            }
            if (missing)
            {
                Logging.LogInfo("Regenerating missing ReplayGain for album: " + group.Key);
                var existing = gains;
                // Analysis gets the values already known, so only the gaps have to be filled.
                gains = AlbumReplayGainAnalyzer.Analyze(inputs, gains);
                // Any source change or a new scan during analysis throws away the whole album's
                // results; the catch below records it, and the album is redone on a later run.
                if (ScanFile.IsRunning || stamps.Any(pair =>
                {
                    var current = Stamp(pair.Key);
                    return current != pair.Value;
                }))
                    throw new IOException("Album sources changed during ReplayGain analysis; values will be regenerated.");
                foreach (var item in group_info)
                {
                    var stamp = stamps[item.Track.SourcePath];
                    var value = gains[item.Track.Id];
                    // Unchanged values keep their earlier sync flag and are not saved again;
                    // changed values are saved and marked for server sync.
                    if (existing.TryGetValue(item.Track.Id, out var previous) && previous.Complete &&
                        previous.AlbumGainDb == value.AlbumGainDb && previous.TrackGainDb == value.TrackGainDb &&
                        previous.AlbumFromTags == value.AlbumFromTags && previous.TrackFromTags == value.TrackFromTags)
                    {
                        gains[item.Track.Id] = value with { NeedsServerSync = previous.NeedsServerSync };
                    }
                    else
                    {
                        repository.Save(item.Track, stamp.Length, stamp.LastWriteTimeUtc, source_signature, value);
                        gains[item.Track.Id] = value with { NeedsServerSync = true };
                    }
                    completed.Add(item.Track.Id);
                    SaveProgress();
                }
            }

            if (missing || gains.Values.Any(gain => gain.NeedsServerSync))
            {
            // An item that needs sync but cannot be matched to a server track makes the run
            // non-authoritative.
            if (!importing)
                foreach (var item in group_info.Where(i => gains[i.Track.Id].NeedsServerSync))
                    if (GetServer(item) is null) authoritative = false;
            // Only tracks already matched in serverTracks can be seeded.
            Item[] seedable = group_info.Where(item =>
                !importing && serverTracks.ContainsKey(item.Track.Id) && gains[item.Track.Id].NeedsServerSync).ToArray();
            RgInfo[] seeds = seedable.Select(item =>
            {
                ReplayGainValues value = gains[item.Track.Id];
                TrackInMemDbItem remote = serverTracks[item.Track.Id];
                // Values are floored to whole decibels, e.g. album -6.4 gives Gain -7 and track
                // -3.2 gives Max -4; FromTags is 1 only when both values came from tags.
                return new RgInfo
                {
                    TrackId = remote.TrackId,
                    AlbumId = remote.AlbumId,
                    Status = 200,
                    Gain = (int)Math.Floor(value.AlbumGainDb!.Value),
                    Max = (int)Math.Floor(value.TrackGainDb!.Value),
                    FromTags = value.AlbumFromTags && value.TrackFromTags ? 1 : 0
                };
            }).ToArray();
            if (seeds.Length > 0)
                client.Api.Save(new RgInfoSaveRequest { SID = server, Info = seeds });
            foreach (var item in seedable)
            {
                var value = gains[item.Track.Id];
                // Each seed is read back and counts as synced only if the server's floored values
                // match exactly.
                var remote = client.Api.Get(StreamerSettings.Token, serverTracks[item.Track.Id].TrackId);
                if (remote is not null && remote.IsComplete &&
                    remote.Gain == Math.Floor(value.AlbumGainDb!.Value) &&
                    remote.MaxVolume == Math.Floor(value.TrackGainDb!.Value))
                    repository.Synced(item.Track.Id, value);
                else authoritative = false;
            }
            }
            }
            catch (Exception ex)
            {
                // A failure affects only this album: it is recorded and logged, and the loop moves
                // on to the next album.
                authoritative = false;
                ScannerStore.SetSetting("replaygain_error", ex.ToString());
                Logging.LogError("ReplayGain reconciliation failed for album " + group.Key, ex);
            }
            // Forced after each album so the 250 ms throttle cannot hold back its final count.
            SaveProgress(true);
        }
        return authoritative;

        void SaveProgress(bool force = false)
        {
            // Even a forced call writes nothing when the counts have not changed.
            string counts = total + " " + completed.Count;
            // Avoid a database transaction per track so analysis dominates,
            // not the scanner polling loop.
            if (lastProgress == counts || !force && DateTime.UtcNow < nextProgress) return;
            // Integer percent, e.g. 37 of 120 gives 3700 / 120 = 30; an empty library reports 100.
            ScannerStore.SetSetting("replaygain_progress", (total == 0 ? 100L : completed.Count * 100L / total).ToString());
            ScannerStore.SetSetting("replaygain_counts", counts);
            lastProgress = counts;
            nextProgress = DateTime.UtcNow.AddMilliseconds(250);
        }

        TrackInMemDbItem? GetServer(Item item)
        {
            // Hits and successful lookups are cached for the rest of the run, so each track
            // reaches the server at most once after a match.
            if (serverTracks.TryGetValue(item.Track.Id, out var cached))
                return cached;
            TrackInMemDbItem? remote = item.Track.ServerId is { } id
                ? HSrvClient.GetTrackInMemDbItem(StreamerSettings.Token, id)
                : HSrvClient.getTracks(StreamerSettings.Token.ToString(), item.Metadata.Artist,
                    item.Metadata.AlbumID, item.Metadata.Album, item.Metadata.Name)?.Where(track =>
                {
                    TimeSpan parsed;
                    TimeSpan.TryParse(track.StartTime, out parsed);
                    string path = string.IsNullOrWhiteSpace(track.SourceFilePath) ? track.FilePath : track.SourceFilePath;
                    return !string.IsNullOrWhiteSpace(path) &&
                        LocalDatabase.SourceKey(path) == LocalDatabase.SourceKey(item.Track.SourcePath) &&
                        Math.Abs(parsed.TotalSeconds - item.Track.Start) < 0.1;
                }).ToArray() is { Length: 1 } matches
                    ? HSrvClient.GetTrackInMemDbItem(StreamerSettings.Token, matches[0].TrackID)
                    : null;
            if (remote is null || string.IsNullOrWhiteSpace(remote.SourceFilePath))
                return null;
            TimeSpan.TryParse(remote.StartTime, out var remoteStart);
            // Results found by a direct ID lookup are checked the same way: same source key and
            // start within 0.1 s, or they are rejected.
            if (LocalDatabase.SourceKey(remote.SourceFilePath) != LocalDatabase.SourceKey(item.Track.SourcePath) ||
                Math.Abs(remoteStart.TotalSeconds - item.Track.Start) >= 0.1)
                return null;
            serverTracks[item.Track.Id] = remote;
            // The local record is bound to the matched server ID so later runs can use the direct
            // lookup.
            if (item.Track.ServerId != remote.TrackId) repository.BindServer(item.Track.Id, remote.TrackId);
            return remote;
        }
    }

    /// <summary>
    /// Local track ID to matched server track, filled by GetServer and cleared at the start of each
    /// run and when server reconciliation fails.
    /// </summary>
    private static readonly Dictionary<long, TrackInMemDbItem> serverTracks = new();
    /// <summary>
    /// Reads the length and last-write ticks through SourceFile.Read, using the stored credential
    /// for the path's UNC share; tuple equality serves as the change test.
    /// </summary>
    private static (long Length, long LastWriteTimeUtc) Stamp(string path) =>
        SourceFile.Read(path, StreamerSettings.GetCredential(Utilities.GetUNCShare(path)), () =>
        {
            var info = new FileInfo(path); return (info.Length, info.LastWriteTimeUtc.Ticks);
        });

    /// <summary>
    /// Pairs a repository track with the scan metadata parsed from its stored JSON.
    /// </summary>
    private sealed record Item(ReplayGainTrack Track, ScanTrack Metadata);
}
