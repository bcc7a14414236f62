/*
 * Keeps per-track ReplayGain values and their server sync state in a local SQLite database,
 * running named statements from SqlStatements through Dapper. Reads open a short-lived connection
 * with LocalDatabase.OpenRead, and writes go through LocalDatabase.WriteCommand. Read and Save
 * identify a stored row by the track's id, start and duration together with the caller's size,
 * ticks and album key. BindServer, Synced and Pending update sync state by row id only.
 */
using Dapper;
using Microsoft.Data.Sqlite;

namespace Privelix.LocalStorage;

public sealed class ReplayGainRepository
{
    readonly string? overridePath;

    public ReplayGainRepository(string? databasePath = null)
    {
        overridePath = databasePath;
    }

    /// <summary>
    /// This is evaluated on every access, so without an override each call follows whatever
    /// LocalDatabase.LibraryPath returns at that moment.
    /// </summary>
    string DatabasePath => overridePath ?? LocalDatabase.LibraryPath;

    public int TotalTracks()
    {
        using var db = LocalDatabase.OpenRead(DatabasePath);
        return db.QuerySingle<int>(SqlStatements.Get("ReplayGain.Total"));
    }

    public HashSet<long> CompleteTrackIds()
    {
        using var db = LocalDatabase.OpenRead(DatabasePath);
        return db.Query<long>(SqlStatements.Get("ReplayGain.CompleteIds")).ToHashSet();
    }

    public bool HasPendingSync()
    {
        using var db = LocalDatabase.OpenRead(DatabasePath);
        return db.QuerySingle<bool>(SqlStatements.Get("ReplayGain.HasPendingSync"));
    }

    public ReplayGainTrack[] Tracks()
    {
        // If the database file is missing, this returns an empty array instead of opening a
        // connection; the other reads in this class go straight to OpenRead.
        if (!File.Exists(DatabasePath)) return [];
        using var db = LocalDatabase.OpenRead(DatabasePath);
        return db.Query<ReplayGainTrack>(SqlStatements.Get("ReplayGain.Tracks")).ToArray();
    }

    public ReplayGainValues? Read(ReplayGainTrack track, long size, long ticks, string albumKey)
    {
        using var db = LocalDatabase.OpenRead(DatabasePath);
        // QuerySingleOrDefault yields null when no row matches and throws if more than one row
        // does.
        return db.QuerySingleOrDefault<ReplayGainValues>(
            SqlStatements.Get("ReplayGain.Read"),
            new
            {
                Id = track.Id,
                Size = size,
                Ticks = ticks,
                Start = track.Start,
                Duration = track.Duration,
                AlbumKey = albumKey
            });
    }

    public void Save(ReplayGainTrack track, long size, long ticks, string albumKey, ReplayGainValues values)
    {
        // Partial values are rejected before any write, so Save never stores only one of the two
        // gains.
        if (!values.Complete) throw new ArgumentException("Both album and track ReplayGain are required.");
        // The gains are stored with flags recording whether each came from the file's tags.
        LocalDatabase.WriteCommand(DatabasePath, SqlStatements.Get("ReplayGain.Save"), new
        {
            Id = track.Id,
            Size = size,
            Ticks = ticks,
            Start = track.Start,
            Duration = track.Duration,
            AlbumKey = albumKey,
            AlbumGain = values.AlbumGainDb,
            TrackGain = values.TrackGainDb,
            AlbumFromTags = values.AlbumFromTags,
            TrackFromTags = values.TrackFromTags
        });
    }

    public void BindServer(long id, long serverId) =>
        LocalDatabase.WriteCommand(DatabasePath, SqlStatements.Get("ReplayGain.BindServer"), new { Id = id, ServerId = serverId });

    /// <summary>
    /// Records the album and track gains that were sent for the row with this id.
    /// </summary>
    public void Synced(long id, ReplayGainValues values) =>
        LocalDatabase.WriteCommand(DatabasePath, SqlStatements.Get("ReplayGain.Synced"), new
        {
            Id = id,
            AlbumGain = values.AlbumGainDb,
            TrackGain = values.TrackGainDb
        });

    public void Pending(long id) =>
        LocalDatabase.WriteCommand(DatabasePath, SqlStatements.Get("ReplayGain.Pending"), new { Id = id });
}
