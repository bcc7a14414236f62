/*
 * Looks up artwork data in the library database, using LocalDatabase.LibraryPath when the
 * constructor receives no path. Both methods return an empty array when the database file does not
 * exist; otherwise each call opens its own read connection.
 */
using Dapper;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Privelix.LocalStorage;

/// <summary>Reusable artwork-reference SQL boundary consumed by the UI and service.</summary>
public sealed class ArtworkReferenceRepository(string? databasePath = null) : IArtworkReferenceRepository
{
    private readonly string? _databasePath = databasePath;

    /// <summary>Finds durable references already accepted for a source signature.</summary>
    public string[] Find(long? albumHash, string album, string artist, string name)
    {
        var path = _databasePath ?? LocalDatabase.LibraryPath;
        if (!File.Exists(path))
        {
            return [];
        }
        using var db = LocalDatabase.OpenRead(path);
        // The hash query is used whenever albumHash has a value, and the name query otherwise. A
        // null artist or name is sent as an empty string, and duplicate results are removed with
        // ordinal comparison, so values that differ only in case are both kept.
        return [.. db.Query<string>(SqlStatements.Get(albumHash.HasValue ? "Artwork.ByHash" : "Artwork.ByName"), new
            {
                AlbumHash = albumHash, Album = album, Artist = artist ?? "", Name = name ?? ""
            }).Distinct(StringComparer.Ordinal)];
    }

    /// <summary>Returns artwork evidence for queued files after the supplied file id.</summary>
    public ArtworkSource[] Sources(long after)
    {
        var path = _databasePath ?? LocalDatabase.LibraryPath;
        if (!File.Exists(path))
        {
            return [];
        }
        using var db = LocalDatabase.OpenRead(path);
        // The after id is bound as @After, and a NULL in column 2 becomes a null ArtworkJson.
        using var command = LocalDatabase.Command(db, null, SqlStatements.Get("Artwork.Sources"), ("@After", after));
        using var reader = command.ExecuteReader();
        var sources = new List<ArtworkSource>();
        while (reader.Read())
        {
            sources.Add(new ArtworkSource(reader.GetInt64(0), reader.GetString(1),
                reader.IsDBNull(2) ? null : reader.GetString(2)));
        }
        return [.. sources];
    }
}
