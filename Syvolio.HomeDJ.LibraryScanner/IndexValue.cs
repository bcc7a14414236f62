/*
 * Holds the scan state saved for each indexed track: its source file, whether this run processed
 * it, and the size, write times and cue details seen when it was last read. SourceChanged compares
 * those stored values with the files on disk. RememberSource records fresh values after a read.
 * LibraryIndex serializes the whole object as JSON, fields included, to persist it between runs.
 */
using System.IO;
using System.Text.Json;

namespace Syvolio.HomeDJ.LibraryScanner;

using System.Runtime.Serialization;
using Enterprise;
using global::Privelix.LocalStorage;

[DataContract]
public class IndexItem
{
    [DataMember(Name="key")]
    public string Key;

    [DataMember(Name="value")]
    public IndexValue Value;
}

public class IndexValue
{
    [DataMember(Name="s")]
    public string Source; //File Source
    public string ConfiguredRootKey;
    [DataMember(Name="f")]
    public bool Processed; //Scan found a match, so indexed
    [DataMember(Name="m")]
    public long Modified; //last time the file was modified
    public long? SourceLength;
    public long? SourceWriteUtcTicks;
    public long? CueWriteUtcTicks;
    public string CuePath;
    public int? CueTrackCount;
    public bool RefreshPending;
    public int? SourceTrackCount;

    /// <summary>
    /// Reports a change only for a value that was recorded and now differs, so a null SourceLength
    /// or SourceWriteUtcTicks never counts as a change. RefreshPending forces true. The cue's write
    /// time is compared only when a cue is passed and a cue time was stored.
    /// </summary>
    internal bool SourceChanged(FileInfo source, FileInfo cue = null)
    {
        if (RefreshPending)
            return true;
        if (SourceLength.HasValue && SourceLength.Value != source.Length)
            return true;
        if (SourceWriteUtcTicks.HasValue && SourceWriteUtcTicks.Value != source.LastWriteTimeUtc.Ticks)
            return true;
        return cue != null && CueWriteUtcTicks.HasValue && CueWriteUtcTicks.Value != cue.LastWriteTimeUtc.Ticks;
    }

    /// <summary>
    /// Takes a snapshot of the file just read and clears RefreshPending, so the next SourceChanged
    /// call compares against it. ConfiguredRootKey is updated only while a read session is active;
    /// otherwise it keeps its old value. Passing no cue clears CuePath and CueWriteUtcTicks.
    /// </summary>
    internal void RememberSource(FileInfo source, FileInfo cue = null, int? cueTrackCount = null)
    {
        if (SourceReadSession.Current != null)
            ConfiguredRootKey = LocalDatabase.SourceKey(SourceReadSession.Current.Root);
        SourceLength = source.Length;
        SourceWriteUtcTicks = source.LastWriteTimeUtc.Ticks;
        CueWriteUtcTicks = cue?.LastWriteTimeUtc.Ticks;
        CuePath = cue?.FullName;
        CueTrackCount = cueTrackCount;
        RefreshPending = false;
    }
}
