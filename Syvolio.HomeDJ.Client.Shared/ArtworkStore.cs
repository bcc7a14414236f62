/*
 * Stores embedded cover pictures on disk under names taken from a SHA-256 of their bytes, and
 * rebuilds any stored pictures that have gone missing. ArtworkStore.Save hashes the bytes, picks
 * an extension from the leading signature bytes or else the MIME type, and writes the file once
 * through a temporary file. ArtworkRecovery pages through the repository's sources, finds artwork
 * references whose files are absent, reopens each source under a read session bound to its library
 * folder, and saves every embedded picture again. Identical bytes hash to the same path, so
 * re-saving restores the exact file a stored reference points to.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using Privelix.LocalStorage;
using TagLib;
using Syvolio.HomeDJ.Configuration;
using File = System.IO.File;

namespace Syvolio.HomeDJ.Client.Shared;

/// <summary>Reference to an extracted embedded picture.</summary>
public sealed record ArtworkReference(string Path, string? MimeType, string Description, string PictureType, int Bytes);

/// <summary>Content-addresses extracted embedded images below a root directory.</summary>
public sealed class ArtworkStore
{
    /// <summary>
    /// Base directory for all stored paths; the constructor falls back to the application base
    /// directory, so it is never null after construction.
    /// </summary>
    private readonly string? root;
    public ArtworkStore(string? root = null) => this.root = root ?? AppContext.BaseDirectory;
    /// <summary>Deletes the files in the cached artwork folder.</summary>
    public static void ClearPlaybackCache(string root)
    {
        var folder = System.IO.Path.Combine(root, "Artwork", "Cached");
        if (!Directory.Exists(folder)) return;
        // A folder that is a reparse point, such as a junction or symbolic link, is left alone so
        // deletion cannot follow it elsewhere; files that fail to delete with an IOException are
        // skipped and the loop goes on.
        if ((File.GetAttributes(folder) & FileAttributes.ReparsePoint) != 0) return;
        foreach (var file in Directory.EnumerateFiles(folder, "*", SearchOption.TopDirectoryOnly))
            try { File.Delete(file); } catch (IOException) { }
    }
    public ArtworkReference Save(IPicture picture)
    {
        var bytes = picture.Data.Data;
        var hash = Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();
        // Shards by the first two pairs of hex digits, so a hash starting "ab12…" with JPEG bytes
        // lands at Artwork/ab/12/ab12….jpg, keeping each directory small.
        var relative = System.IO.Path.Combine("Artwork", hash[..2], hash[2..4], hash + Extension(bytes, picture.MimeType));
        var full = System.IO.Path.Combine(root!, relative);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full)!);
        // An existing file is kept unchanged: the same path always means the same bytes.
        if (!File.Exists(full))
        {
            // Writing to a uniquely named temporary file and then moving it means a reader never
            // sees a half-written picture, and two concurrent saves never share a temporary file.
            var temporary = full + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                File.WriteAllBytes(temporary, bytes);
                // If the move fails because another writer already created the target, that copy
                // holds the same bytes, so the error is ignored; the finally block removes any
                // leftover temporary file.
                try { File.Move(temporary, full); }
                catch (IOException) when (File.Exists(full)) { }
            }
            finally { if (File.Exists(temporary)) File.Delete(temporary); }
        }
        // The returned path is relative to the root, so references stay valid if the root moves;
        // Bytes is the picture's length in bytes.
        return new ArtworkReference(relative, picture.MimeType, picture.Description, picture.Type.ToString(), bytes.Length);
    }
    /// <summary>
    /// Signatures are tested in order against the start of the data; only when none match does the
    /// MIME type decide. Empty data matches no signature, and a null or unknown MIME type gives
    /// ".bin".
    /// </summary>
    private static string Extension(byte[] bytes, string? mime) =>
        bytes.AsSpan().StartsWith(new byte[] { 0xFF, 0xD8, 0xFF }) ? ".jpg" :
        bytes.AsSpan().StartsWith(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }) ? ".png" :
        bytes.AsSpan().StartsWith(new byte[] { 0x47, 0x49, 0x46, 0x38 }) ? ".gif" :
        (bytes.AsSpan().StartsWith(new byte[] { 0x49, 0x49, 0x2A, 0 }) || // TIFF (little + big endian)
         bytes.AsSpan().StartsWith(new byte[] { 0x4D, 0x4D, 0, 0x2A }) ||
         bytes.AsSpan().StartsWith(new byte[] { 0x49, 0x49, 0x2B, 0 }) ||
         bytes.AsSpan().StartsWith(new byte[] { 0x4D, 0x4D, 0, 0x2B })) ? ".tiff" :
        bytes.AsSpan().StartsWith(new byte[] { 0x42, 0x4D }) ? ".bmp" :
        (bytes.Length >= 12 && bytes.AsSpan().StartsWith(new byte[] { 0x52, 0x49, 0x46, 0x46 }) &&
         bytes[8] == (byte)'W' && bytes[9] == (byte)'E' && bytes[10] == (byte)'B' && bytes[11] == (byte)'P') ? ".webp" : // WEBP
        // no known magic -> fall back to the MIME type
        (mime ?? "").ToLowerInvariant() switch
        {
            "image/jpeg" or "image/jpg" => ".jpg",
            "image/png" => ".png",
            "image/tiff" => ".tiff",
            "image/gif" => ".gif",
            "image/bmp" => ".bmp",
            "image/webp" => ".webp",
            "image/avif" => ".avif",
            "image/heic" or "image/heif" => ".heic",
            "image/svg+xml" => ".svg",
            "image/x-icon" or "image/vnd.microsoft.icon" => ".ico",
            "image/x-pcx" => ".pcx",
            _ => ".bin"
        };
}

/// <summary>One-time startup repair for embedded covers missing from the extracted artwork cache.</summary>
public sealed class ArtworkRecovery
{
    /// <summary>
    /// Process-wide flag set to 1 by the first Start call; later calls return at once.
    /// </summary>
    private static int started;
    private readonly IArtworkReferenceRepository repository;
    private readonly ArtworkStore store;
    private readonly string root;
    private readonly Func<string, IPicture[]> pictures;
    public ArtworkRecovery(IArtworkReferenceRepository repository, string root, Func<string, IPicture[]> pictures)
    { this.repository = repository; this.root = root; this.pictures = pictures; store = new ArtworkStore(root); }
    public static void Start()
    {
        if (Interlocked.CompareExchange(ref started, 1, 0) != 0) return;
        // Runs on a background thread so startup is not blocked and the process can exit mid-run;
        // any exception escaping Run is logged and the run ends.
        new Thread(() => { try { var r = new ArtworkRecovery(new ArtworkReferenceRepository(null), AppContext.BaseDirectory, path => { using var file = TagLib.File.Create(path, ReadStyle.None, StreamerSettings.GetCredential(Enterprise.Utilities.GetUNCShare(path))); return file.Tag.Pictures ?? Array.Empty<IPicture>(); }); Enterprise.Diagnostics.Logging.LogInfo("Restored missing embedded artwork files: " + r.Run()); } catch (Exception ex) { Enterprise.Diagnostics.Logging.LogError("Artwork recovery did not finish; it will retry at the next startup.", ex); } }) { IsBackground = true, Name = "Embedded artwork recovery" }.Start();
    }
    public int Run()
    {
        // FileId of the last source handled; each repository call passes it so paging continues
        // until an empty batch ends the loop.
        long afterId = 0;
        int restored = 0;
        // Paths already known to exist on disk, compared case-insensitively, so repeated
        // references skip the file check.
        var checkedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        Enterprise.SourceReadSession? session = null;
        IDisposable? sessionBinding = null;
        string? currentRoot = null;
        try
        {
            while (true)
            {
                // Waits, polling each second, while a library scan runs; checked again before
                // every source.
                if (ScanFile.IsRunning) { Thread.Sleep(1000); continue; } // never contend with library writes
                var sources = repository.Sources(afterId);
                if (sources.Length == 0) break;
                foreach (var source in sources)
                {
                    while (ScanFile.IsRunning) Thread.Sleep(1000);
                    // Advanced before the work, so a source that throws is logged and not retried
                    // in this run.
                    afterId = source.FileId;
                    // Cleared once it passes 10000 entries to bound memory; cleared paths are
                    // simply checked on disk again.
                    if (checkedPaths.Count > 10000) checkedPaths.Clear();
                    var existing = JsonSerializer.Deserialize<ArtworkReference[]>(source.ArtworkJson ?? "[]") ?? Array.Empty<ArtworkReference>();
                    var missing = existing.Where(a => !checkedPaths.Contains(a.Path) && !File.Exists(System.IO.Path.Combine(root, a.Path))).ToArray();
                    foreach (var saved in existing.Except(missing)) checkedPaths.Add(saved.Path);
                    if (missing.Length == 0) continue;
                    try
                    {
                        // Use the library share whose root path (not merely current
                        // directory) contains this file. Rebind only at folder boundaries.
                        var folder = FolderSettings.Folders.Where(f => source.SourcePath.StartsWith(f.TrimEnd('\\') + "\\", StringComparison.OrdinalIgnoreCase)).OrderByDescending(f => f.Length).FirstOrDefault()
                            ?? System.IO.Path.GetDirectoryName(source.SourcePath)!;
                        // The longest configured folder that prefixes the path with a trailing
                        // backslash wins; for example, with "\\srv\music" and "\\srv\music\jazz",
                        // "\\srv\music\jazz\a.flac" picks the second, while "\\srv\music2\b.mp3"
                        // matches neither and uses its own directory.
                        if (!string.Equals(currentRoot, folder, StringComparison.OrdinalIgnoreCase))
                        {
                            // The binding is released before its session, and both are replaced
                            // only when the folder changes.
                            sessionBinding?.Dispose();
                            session?.Dispose();
                            currentRoot = folder;
                            session = new Enterprise.SourceReadSession(folder, StreamerSettings.GetCredential(Enterprise.Utilities.GetUNCShare(source.SourcePath)));
                            sessionBinding = session.Bind();
                        }
                        var artwork = pictures(source.SourcePath);
                        // Every embedded picture is saved, not just the missing ones; existing
                        // files are left as they are.
                        foreach (var picture in artwork) store.Save(picture);
                        foreach (var saved in missing)
                            if (File.Exists(System.IO.Path.Combine(root, saved.Path)))
                            {
                                // Counted only when the missing path now exists, meaning the file
                                // still embeds identical picture bytes.
                                restored++; checkedPaths.Add(saved.Path);
                            }
                    }
                    catch (Exception ex) { Enterprise.Diagnostics.Logging.LogError("Unable to recover embedded artwork from: " + source.SourcePath, ex); }
                }
            }
        }
        finally
        {
            // Releases the last session opened, whether the loop ended normally or threw.
            sessionBinding?.Dispose();
            session?.Dispose();
        }
        return restored;
    }
}
