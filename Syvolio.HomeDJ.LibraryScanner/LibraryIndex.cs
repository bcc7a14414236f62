/*
 * Keeps the scan index in memory, guarded by one lock. It holds three maps: lookup key to entry,
 * source key to every entry read from that source, and each known source key with a flag that is
 * set once the source is seen this run. LoadIndex rebuilds all three from the repository and marks
 * every entry unprocessed. During a scan, Add, MarkUnchangedContainer and SelectChangedFiles mark
 * entries processed, either as new or as found unchanged. SaveIndex writes every entry, plus the
 * sources seen, back under the current run id. The unchanged-file checks depend on the source
 * grouping, so LoadIndex must run before them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Enterprise;
using Privelix.LocalStorage;
using Syvolio.HomeDJ.Client.UnEncrypted;
using Syvolio.HomeDJ.Client.Shared;
using LocalDatabase = Privelix.LocalStorage.LocalDatabase;

namespace Syvolio.HomeDJ.LibraryScanner;

internal static class LibraryIndex
{
    /// <summary>
    /// IndexValue keeps its data in public fields, and System.Text.Json skips fields by default, so
    /// without IncludeFields the stored state would hold none of them.
    /// </summary>
    static readonly JsonSerializerOptions options=new JsonSerializerOptions
    {
        IncludeFields=true
    };

    internal static string Serialize(IndexValue value)
    {
        return JsonSerializer.Serialize(value, options);
    }

    static readonly object gate=new object();
    static readonly IndexDictionary index=new IndexDictionary();
    /// <summary>
    /// One source file can yield several entries, as with an ISO or a file split by a cue sheet, so
    /// each source key holds a list. Entries are only appended here; the maps are emptied only by
    /// LoadIndex.
    /// </summary>
    static readonly Dictionary<string, List<IndexValue>> bySource=new Dictionary<string, List<IndexValue>>(System.StringComparer.Ordinal);
    /// <summary>
    /// The flag is false for sources loaded from the repository and becomes true once
    /// IsSourceExists sees the path this run. SaveIndex reports only the true ones.
    /// </summary>
    static readonly Dictionary<string, bool> sources=new Dictionary<string, bool>(System.StringComparer.Ordinal);
    static readonly IScanIndexRepository repository=new ScanIndexRepository(LibraryStore.Current);

    internal static void LoadIndex()
    {
        lock(gate)
        {
            index.Clear();
            bySource.Clear();
            sources.Clear();
            foreach(string key in repository.SourceKeys()) sources[key]=false;
            foreach(ScanIndexEntry entry in repository.Load())
            {
                // An entry saved without state gets RefreshPending, so SourceChanged reports it as
                // changed and it is read again.
                IndexValue value=entry.State!=null
                    ? JsonSerializer.Deserialize<IndexValue>(entry.State, options)
                    : new IndexValue
                    {
                        Source=entry.SourcePath,
                        RefreshPending=true
                    };
                // Processed is reset so that, after loading, only entries touched during this run
                // count as processed.
                value.Processed=false;
                index[new LibraryFile(entry.LookupPath).Key]=value;
                AddSource(value);
            }
        }
    }

    /// <summary>
    /// Saves every entry, processed or not, together with its flag, size and write time. The return
    /// value counts all entries, or only the processed ones when processedOnly is set: with 10
    /// entries of which 7 are processed, it returns 7 or 10.
    /// </summary>
    internal static int SaveIndex(bool processedOnly)
    {
        lock(gate)
        {
            var updates=index.Select(item => new ScanIndexUpdate(item.Key, item.Value.Source,
                JsonSerializer.Serialize(item.Value, options), item.Value.Processed,
                item.Value.SourceLength, item.Value.SourceWriteUtcTicks));
            repository.Save(updates, ScannerStore.RunId);
            ScanFile.WriteProgress("Saving scan state", -2, 0);
            repository.ObserveSources(sources.Where(static x => x.Value).Select(static x => x.Key), ScannerStore.RunId);
            return index.Count(x => !processedOnly || x.Value.Processed);
        }
    }

    /// <summary>
    /// Returns true for a duplicate: the error is logged and the existing entry is kept unchanged.
    /// Returns false after inserting the new value as processed and adding it to its source group.
    /// </summary>
    internal static bool Add(LibraryFile file, IndexValue value)
    {
        lock(gate)
        {
            if(index.TryGetValue(file.Key, out IndexValue existing))
            {
                ScannerStore.Error(value.Source,
                    "Duplicate legacy lookup key: "+file.Key+"; existing source: "+existing.Source,
                    "duplicate");
                return true;
            }
            value.Processed = true;
            index.Add(file.Key, value);
            AddSource(value);
            return false;
        }
    }

    /// <summary>
    /// Returns null when the key is not indexed.
    /// </summary>
    internal static IndexValue Get(LibraryFile key)
    {
        lock(gate)
        {
            return index.TryGetValue(key.Key, out IndexValue value) ? value : null;
        }
    }

    internal static bool Contains(LibraryFile key)
    {
        lock(gate)
        {
            return index.ContainsKey(key.Key);
        }
    }

    /// <summary>
    /// Does not take the lock itself; every caller already holds gate.
    /// </summary>
    static void AddSource(IndexValue value)
    {
        string key=LocalDatabase.SourceKey(value.Source);
        if(!bySource.TryGetValue(key, out List<IndexValue> tracks))
            bySource.Add(key, tracks=new List<IndexValue>());
        tracks.Add(value);
    }

    /// <summary>
    /// Counts a container as unchanged only if every entry for its source key carries exactly this
    /// path (case-insensitive), a SourceTrackCount equal to the number of entries, and recorded
    /// stats that still match. For example, three entries each with SourceTrackCount 3 are all
    /// marked processed and trackCount is 3; if one says 4, the method returns false and marks
    /// nothing. Cue times are not checked here.
    /// </summary>
    internal static bool MarkUnchangedContainer(FileInfo file, out int trackCount)
    {
        lock(gate)
        {
            trackCount=0;
            if(!bySource.TryGetValue(LocalDatabase.SourceKey(file.FullName), out List<IndexValue> tracks) || tracks.Count==0)
                return false;
            if(tracks.Any(track => !file.FullName.Equals(track.Source, System.StringComparison.OrdinalIgnoreCase) ||
                track.SourceTrackCount!=tracks.Count || !track.SourceLength.HasValue ||
                !track.SourceWriteUtcTicks.HasValue || track.SourceChanged(file)))
                return false;
            foreach(IndexValue track in tracks) track.Processed=true;
            trackCount=tracks.Count;
            return true;
        }
    }

    /// <summary>
    /// Returns the files that need reading and marks the entries of the others as processed, adding
    /// their number to unchangedTracks.
    /// </summary>
    internal static FileInfo[] SelectChangedFiles(FileInfo[] files, out int unchangedTracks)
    {
        lock(gate)
        {
            unchangedTracks=0;
            var cues=files.Where(file => file.Extension.Equals(".cue", System.StringComparison.OrdinalIgnoreCase))
                .ToDictionary(file => LocalDatabase.SourceKey(file.FullName));
            // Groups the entries of the listed non-cue files by the cue sheet they were split
            // from.
            var cueTracks=new Dictionary<string, List<IndexValue>>(System.StringComparer.Ordinal);
            foreach(FileInfo file in files.Where(file => !file.Extension.Equals(".cue", System.StringComparison.OrdinalIgnoreCase)))
            {
                if(!bySource.TryGetValue(LocalDatabase.SourceKey(file.FullName), out List<IndexValue> tracks))
                    continue;
                foreach(IndexValue track in tracks.Where(track => !string.IsNullOrEmpty(track.CuePath)))
                {
                    string cuePath=LocalDatabase.SourceKey(track.CuePath);
                    if(!cueTracks.TryGetValue(cuePath, out List<IndexValue> group))
                        cueTracks.Add(cuePath, group=new List<IndexValue>());
                    group.Add(track);
                }
            }
            // If a listed cue has no indexed tracks among the listed files, every file in the list
            // is returned for reading.
            if(cues.Keys.Any(key => !cueTracks.ContainsKey(key)))
                return files;
            var selected=new HashSet<string>(System.StringComparer.Ordinal);
            foreach(FileInfo file in files.Where(file => !file.Extension.Equals(".cue", System.StringComparison.OrdinalIgnoreCase)))
            {
                string sourceKey=LocalDatabase.SourceKey(file.FullName);
                // A file is unchanged when it has entries and every entry has matching recorded
                // stats. An entry with a stored cue time also needs that cue in this list, with
                // the same write time and the same number of grouped tracks; an entry without one
                // must have no cue path. ISO files also need every SourceTrackCount to equal the
                // number of entries.
                if(bySource.TryGetValue(sourceKey, out List<IndexValue> tracks) && tracks.Count>0 && tracks.All(track =>
                    track.SourceLength.HasValue && track.SourceWriteUtcTicks.HasValue && !track.SourceChanged(file) &&
                    (track.CueWriteUtcTicks.HasValue ?
                        (!string.IsNullOrEmpty(track.CuePath) && cues.TryGetValue(LocalDatabase.SourceKey(track.CuePath), out FileInfo cue) &&
                        track.CueWriteUtcTicks.Value==cue.LastWriteTimeUtc.Ticks &&
                        track.CueTrackCount==cueTracks[LocalDatabase.SourceKey(track.CuePath)].Count) :
                        string.IsNullOrEmpty(track.CuePath))) &&
                    (!file.Extension.Equals(".iso", System.StringComparison.OrdinalIgnoreCase) ||
                     tracks.All(track => track.SourceTrackCount==tracks.Count)))
                {
                    foreach(IndexValue track in tracks)
                    {
                        track.Processed=true;
                        if(SourceReadSession.Current!=null)
                            track.ConfiguredRootKey=LocalDatabase.SourceKey(SourceReadSession.Current.Root);
                    }
                    unchangedTracks+=tracks.Count;
                }
                else selected.Add(sourceKey);
            }
            // A cue is selected when any of its tracks comes from a selected source, so a changed
            // audio file is read again together with its sheet. The lookup cannot miss, because
            // the check above already returned when a cue had no group.
            foreach(var cue in cues) if(cueTracks[cue.Key].Any(track => selected.Contains(LocalDatabase.SourceKey(track.Source)))) selected.Add(cue.Key);
            // The result keeps the input order.
            return files.Where(file => selected.Contains(LocalDatabase.SourceKey(file.FullName))).ToArray();
        }
    }

    /// <summary>
    /// Becomes true once LoadIndex finds any source key, or once any path has been marked.
    /// </summary>
    public static bool HasAllFilesIndexLoaded
    {
        get { lock(gate) return sources.Count>0; }
    }

    public static void MarkSourceFile(string path)
    {
        IsSourceExists(path);
    }

    /// <summary>
    /// Checks for the source without marking it as seen.
    /// </summary>
    internal static bool IsKnownSource(string path)
    {
        lock(gate) return sources.ContainsKey(LocalDatabase.SourceKey(path));
    }

    /// <summary>
    /// Returns whether the source key was already known, then marks it as seen this run so that
    /// SaveIndex reports it.
    /// </summary>
    internal static bool IsSourceExists(string path)
    {
        lock(gate)
        {
            string key=LocalDatabase.SourceKey(path);
            bool existed=sources.ContainsKey(key);
            sources[key]=true;
            return existed;
        }
    }

    /// <summary>
    /// Empties only the lookup map; the source groups and source flags keep their contents until
    /// the next LoadIndex.
    /// </summary>
    internal static void Clear()
    {
        lock(gate) index.Clear();
    }

    internal static void Close()
    {
        Clear();
    }

}
