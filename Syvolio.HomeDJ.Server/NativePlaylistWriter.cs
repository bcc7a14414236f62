/*
 * Turns a list of playlist items into three outputs at once: media elements inside a WPL seq
 * element that the caller has already opened, an extended M3U for VLC, and an M3U for foobar2000.
 * Items with a start time become VLC start/stop ranges, and go to foobar only when exactly one cue
 * sheet track matches, while items without a start time go to all three outputs. Cue sheets are
 * scanned once per directory and cached in the instance, so later items from the same folder reuse
 * the first scan.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Globalization;
using System.Linq;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ServiceModel;
namespace Syvolio.HomeDJ.Server;
internal sealed class NativePlaylistWriter
{
    /// <summary>
    /// Turns CR and LF into spaces so a title cannot break the one-line #EXTINF entry; null becomes
    /// an empty string.
    /// </summary>
    private static string OneLine(string value) => (value ?? "").Replace('\r', ' ').Replace('\n', ' ');
    /// <summary>
    /// Invariant culture with up to seven decimals and no trailing zeros, e.g. 90.5 gives "90.5"
    /// and 180 gives "180".
    /// </summary>
    private static string Seconds(double value)
    => value.ToString("0.#######", CultureInfo.InvariantCulture);
    private sealed record CueReference(string CuePath, string AudioPath, TimeSpan Start, int Subsong);
    /// <summary>
    /// Keyed by directory, case-insensitive; an entry stays cached even when empty, so a folder
    /// with no usable cue sheets is not scanned again.
    /// </summary>
    private readonly Dictionary<string, List<CueReference>> cues = new(StringComparer.OrdinalIgnoreCase);
    public void Write(
     IEnumerable<PlaylistItem> items,
     XmlWriter wpl, TextWriter vlc, TextWriter foobar)
    {
        foreach (var item in items)
        {
            var path = item.FilePath;
            // Skips empty paths, paths with line breaks or NUL that would corrupt the line-based
            // output, relative paths and .iso images.
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(['\r', '\n', '\0']) >= 0 || !Path.IsPathFullyQualified(path) || Path.GetExtension(path).Equals(".iso", StringComparison.OrdinalIgnoreCase))
                continue;
            var display = OneLine(item.ArtistName + " - " + item.Title);
            // A positive parsable Duration string overrides Seconds, e.g. "00:03:30" gives 210.
            double duration = item.Seconds;
            if (TimeSpan.TryParse(
                item.Duration, CultureInfo.InvariantCulture, out var parsedDuration)
                && parsedDuration > TimeSpan.Zero)
            {
                duration = parsedDuration.TotalSeconds;
            }
            if (!string.IsNullOrWhiteSpace(item.StartTime))
            {
                // An item whose start time does not parse, is negative, or has no positive finite
                // duration is dropped from every output.
                if (TimeSpan.TryParse(item.StartTime, CultureInfo.InvariantCulture, out var start)
                && start >= TimeSpan.Zero && duration > 0 && double.IsFinite(duration))
                {
                    vlc.WriteLine("#EXTINF:" + Seconds(duration) + "," + display);
                    vlc.WriteLine("#EXTVLCOPT:start-time=" + Seconds(start.TotalSeconds));
                    // Stop time is start plus duration, e.g. start 120 s and duration 210 s give
                    // stop-time=330.
                    vlc.WriteLine("#EXTVLCOPT:stop-time=" + Seconds(start.TotalSeconds + duration));
                    vlc.WriteLine(path);
                    var cue = FindCue(path, start);
                    if (cue is not null)
                    {
                        foobar.WriteLine("#EXTINF:" + Seconds(duration) + "," + display);
                        foobar.WriteLine("#foo-subsongs:" + cue.Subsong.ToString(CultureInfo.InvariantCulture));
                        foobar.WriteLine(cue.CuePath);
                    }
                }
            }
            else
            {
                vlc.WriteLine("#EXTINF:" + Seconds(Math.Max(0, duration)) + "," + display);
                vlc.WriteLine(path);
                foobar.WriteLine("#EXTINF:" + Seconds(Math.Max(0, duration)) + "," + display);
                foobar.WriteLine(path);
                // WPL gets only whole-file items and never the ranged ones.
                wpl.WriteStartElement("media");
                wpl.WriteAttributeString("src", path);
                wpl.WriteEndElement();
            }
        }
    }
    /// <summary>
    /// Returns the single cue track whose audio file and start match, or null when none, several or
    /// an IO error.
    /// </summary>
    private CueReference? FindCue(string source, TimeSpan start)
    {
        try
        {
            var directory = Path.GetDirectoryName(source);
            if (!cues.TryGetValue(directory!, out var entries))
            {
                entries = [];
                // Stored before scanning, so if listing the folder throws, the empty list stays
                // cached and is not retried.
                cues[directory!] = entries;
                var credential = StreamerSettings.GetCredential(
                    Enterprise.Utilities.GetUNCShare(directory));
                foreach (var cue in Enterprise.SourceFile.Read<string[]>(directory, credential,
                () => Directory.GetFiles(directory, "*.cue")))
                {
                    try
                    {
                        // Each cue file is parsed on its own; a bad one is skipped by the inner
                        // catch and the rest are still read.
                        var sheet = new CueSheet(Enterprise.SourceFile.ReadAllText(cue, credential), new[] { '\n' });
                        foreach (var track in sheet.Tracks)
                        {
                            if (track.TrackNumber <= 0 || string.IsNullOrWhiteSpace(track.DataFile?.Filename))
                                continue;
                            // Relative FILE names resolve against the cue's folder; a rooted name
                            // replaces the folder in Path.Combine.
                            var audio = Path.GetFullPath(Path.Combine(directory!,
                            track.DataFile.Filename));
                            entries.Add(new CueReference(cue, audio, track.StartTime, track.TrackNumber));
                        }
                    }
                    catch (Exception ex) when (
                    ex is IOException || ex is UnauthorizedAccessException ||
                    ex is ArgumentException || ex is FormatException ||
                    ex is IndexOutOfRangeException || ex is System.ComponentModel.Win32Exception)
                    {
                    }
                }
            }
            // Matches within 0.1 s to absorb rounding; Take(2) is enough to tell a unique match
            // from an ambiguous one.
            var matches = entries.Where(entry => string.Equals(
            entry.AudioPath, source, StringComparison.OrdinalIgnoreCase) &&
            Math.Abs((entry.Start - start).TotalSeconds) < 0.1).Take(2).ToArray();
            return matches.Length == 1 ? matches[0] : null;
        }
        catch (Exception ex) when (
        ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is System.ComponentModel.Win32Exception)
        {
            return null;
        }
    }
}
