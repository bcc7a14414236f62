/*
 * Reads and writes per-track analysis rows in the library's SQLite database, with every statement
 * looked up by name through SqlStatements. Reads open a read connection from the shared
 * LibraryStore and build records column by column, so the column order of each named query is part
 * of the contract. Read and Counts return empty results when the database file does not exist yet,
 * while CheckSources and CheckBatch open it unconditionally. All writes go through WriteBatch,
 * which saves metadata first and then each analysis entry inside a single write transaction.
 */
using Dapper;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Privelix.LocalStorage;

/// <summary>Reusable analysis SQL boundary consumed by the UI and IPC service.</summary>
public sealed class AnalysisRepository(LibraryStore library) : IAnalysisRepository
{
    private readonly LibraryStore _library = library;

    /// <summary>Reads current-state facts without loading sketches.</summary>
    public string[] CheckSources()
    {
        using var db = _library.OpenRead();
        using var command = LocalDatabase.Command(db, null,
            SqlStatements.Get("Analysis.CheckSources"), []);
        using var reader = command.ExecuteReader();
        var sources = new List<string>();
        while (reader.Read())
        {
            sources.Add(reader.GetString(0));
        }
        return [.. sources];
    }

    /// <summary>Projects one analysis write for freshness and conditions.</summary>
    public AnalysisCheckRow[] CheckBatch(IEnumerable<string> sources)
    {
        // Source paths are mapped through SourceKey and deduplicated, then sent as one JSON array
        // parameter, so the whole batch is queried in one round trip; paths that map to the same
        // key are sent only once.
        var queuedSources = JsonSerializer.Serialize(sources.Select(LocalDatabase.SourceKey).Distinct());
        using var db = _library.OpenRead();
        using var command = LocalDatabase.Command(db, null,
            SqlStatements.Get("Analysis.CheckBatch"), ("$sources", queuedSources));
        using var reader = command.ExecuteReader();
        var rows = new List<AnalysisCheckRow>();
        while (reader.Read())
        {
            // Columns 0 to 4 form the StoredTrack. Nullable analysis columns become null or 0,
            // while columns 12 to 14 are read without null checks, so the query must always return
            // values there.
            rows.Add(new AnalysisCheckRow(
                new StoredTrack(reader.GetInt64(0), reader.GetString(1), reader.GetString(2),
                    reader.IsDBNull(3) ? null : reader.GetString(3), reader.GetInt64(4)),
                reader.GetString(5),
                reader.IsDBNull(6) ? null : reader.GetInt32(6),
                reader.IsDBNull(7) ? null : reader.GetString(7),
                reader.IsDBNull(8) ? 0 : reader.GetInt64(8),
                reader.IsDBNull(9) ? 0 : reader.GetInt64(9),
                reader.IsDBNull(10) ? null : reader.GetString(10),
                reader.IsDBNull(11) ? 0 : reader.GetInt32(11),
                reader.GetInt64(12), reader.GetInt64(13),
                reader.GetInt32(14))
            {
                // A NULL strength becomes 0 before the cast to AnalysisStrength.
                Strength = (AnalysisStrength)(reader.IsDBNull(15) ? 0 : reader.GetInt32(15))
            });
        }
        return [.. rows];
    }

    /// <summary>Reads derived sketches.</summary>
    public IEnumerable<AnalysisRecord> Read(bool fingerprints, string? lookup = null)
    {
        // Because Read is an iterator, this check and the connection run only when enumeration
        // starts, and the connection stays open until the caller finishes or disposes the
        // enumerator.
        if (!File.Exists(_library.DatabasePath))
        {
            yield break;
        }
        using var db = _library.OpenRead();
        // Two flags choose one of four statements: a null lookup selects the Read queries over all
        // rows, otherwise the Find queries filter on the key of the lookup; fingerprints selects
        // the variant with blob columns. $key is bound to null when no lookup is given.
        using var command = LocalDatabase.Command(db, null,
            SqlStatements.Get(lookup is null
                ? fingerprints ? "Analysis.ReadFingerprints" : "Analysis.ReadSummaries"
                : fingerprints ? "Analysis.FindFingerprints" : "Analysis.FindSummaries"),
            ("$key", lookup is null ? null : LocalDatabase.Key(lookup)));
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            // Blobs at columns 7 and 8 are returned only when fingerprints were requested, column
            // 7 is not NULL and column 9 equals 1; otherwise both are null. Strength sits at
            // column 10 in fingerprint queries and at column 7 in summary queries.
            var hasCurrentFingerprint = fingerprints && !reader.IsDBNull(7) && reader.GetInt32(9) == 1;
            yield return new AnalysisRecord(
                reader.GetInt32(0), reader.GetString(1),
                reader.GetInt64(2), reader.GetInt64(3),
                reader.IsDBNull(4) ? null : reader.GetString(4),
                reader.IsDBNull(5) ? null : reader.GetString(5),
                reader.GetInt32(6),
                hasCurrentFingerprint ? (byte[])reader[7] : null,
                hasCurrentFingerprint ? (byte[])reader[8] : null)
            {
                Strength = (AnalysisStrength)reader.GetInt32(fingerprints ? 10 : 7)
            };
        }
    }

    /// <summary>Stores analysis under the prevailing track identity.</summary>
    public void Write(string libraryPath, string sourcePath, AnalysisRecord record, string state, int similarityVersion, string fingerprint) =>
        WriteBatch([new AnalysisWrite(libraryPath, sourcePath, record, state, similarityVersion, fingerprint)], []);

    /// <summary>Stores a batch of analysis writes and metadata refreshes in one transaction.</summary>
    public void WriteBatch(IEnumerable<AnalysisWrite> entries, IEnumerable<TrackWrite> tracks)
    {
        // Both inputs are materialized once, so the empty check and the loops inside the
        // transaction do not enumerate them again.
        var analysis = entries.ToArray();
        var metadata = tracks.ToArray();
        // When both inputs are empty, nothing is opened and no transaction starts.
        if (analysis.Length == 0 && metadata.Length == 0)
        {
            return;
        }
        LocalDatabase.WriteTransaction(_library.DatabasePath, (db, tx) =>
        {
            // Metadata saves run before any analysis entry, within the same transaction.
            foreach (var track in metadata)
            {
                _library.Save(db, tx, track);
            }
            foreach (var (libraryPath, sourcePath, record, state, similarityVersion, fingerprint) in analysis)
            {
                // EnsureTrack supplies the id. Rebind and Save then run in that order with the
                // same id and library-path key.
                var id = _library.EnsureTrack(db, tx, libraryPath, sourcePath);
                LocalDatabase.Execute(db, tx, SqlStatements.Get("Analysis.Rebind"),
                    ("$id", id), ("$key", LocalDatabase.Key(libraryPath)));
                LocalDatabase.Execute(db, tx, SqlStatements.Get("Analysis.Save"),
                    ("$id", id), ("$state", state), ("$version", record.Version), ("$similarity", similarityVersion),
                    ("$strength", (int)record.Strength),
                    ("$size", record.Length), ("$ticks", record.WriteTicks),
                    ("$input", record.InputJson), ("$signature", record.SignatureJson),
                    ("$error", record.Error), ("$rejected", record.RejectedVersion), ("$key", LocalDatabase.Key(libraryPath)));
                // Fingerprint blobs are stored only when frames, reliability and fingerprint are
                // all non-null. If any of them is missing, the stored fingerprints for the id are
                // deleted, so the write leaves none for that track.
                if (record.Frames is not null && record.Reliability is not null && fingerprint is not null)
                {
                    LocalDatabase.Execute(db, tx, SqlStatements.Get("Analysis.SaveFingerprints"), ("$id", id), ("$fingerprint", fingerprint),
                        ("$frames", record.Frames), ("$reliability", record.Reliability));
                }
                else
                {
                    LocalDatabase.Execute(db, tx, SqlStatements.Get("Analysis.DeleteFingerprints"), ("$id", id));
                }
                // The sync enqueue is part of the same transaction, so it commits or rolls back
                // together with the analysis save.
                LocalDatabase.Execute(db, tx, SqlStatements.Get("AnalysisSync.Enqueue"), ("$id", id));
            }
        });
    }

    /// <summary>Reads background-work totals.</summary>
    public AnalysisStatistics Counts(int analyzerVersion, int similarityVersion)
    {
        // A missing database yields all-zero totals without creating the file.
        if (!File.Exists(_library.DatabasePath))
        {
            return new AnalysisStatistics(0, 0, 0, 0);
        }
        using var db = _library.OpenRead();
        using var command = LocalDatabase.Command(db, null,
            SqlStatements.Get("Analysis.Counts"),
            ("$version", analyzerVersion), ("$similarity", similarityVersion));
        using var reader = command.ExecuteReader();
        // The result of Read is not checked, so the Counts query must return exactly one row with
        // four integer columns.
        reader.Read();
        return new AnalysisStatistics(reader.GetInt32(0), reader.GetInt32(1), reader.GetInt32(2), reader.GetInt32(3));
    }
}
