/*
 * Turns track, file and failure events into calls on an IPreviewRepository, storing each preview
 * path relative to a root folder (the application base directory for Current) with backslash
 * separators. ReconcileMissingFiles walks the recorded files page by page and flags each one no
 * longer on disk.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Privelix.LocalStorage;
using Syvolio.HomeDJ.ServiceModel;

namespace Syvolio.HomeDJ.Client.Shared
{
    /// <summary>Records preview files of central-server tracks in the local library database.</summary>
    public sealed class PreviewCatalog
    {
        readonly IPreviewRepository _repository;
        readonly string _root;

        public PreviewCatalog(IPreviewRepository repository, string root)
        {
            _repository = repository;
            _root = root;
        }

        public static PreviewCatalog Current { get; } = new PreviewCatalog(new PreviewRepository(), AppContext.BaseDirectory);

        /// <summary>Tracks seen in a run (null: outside a run).</summary>
        public void Observe(IEnumerable<TrackInMemDbItem> tracks, string run)
        {
            _repository.Observe(tracks.Select(t => new PreviewTrack(t.TrackId, t.SourceFilePath, StartSeconds(t.StartTime))), run);
        }

        /// <summary>The preview of a track was written to <paramref name="path"/>.</summary>
        public void Ready(long trackId, string path)
        {
            var file = new FileInfo(path);
            // The comparison ignores case, and a path under the root loses the root and any
            // leading separators. For example, root C:\App and file C:\App\previews\7.mp3 give
            // previews\7.mp3. Other paths stay absolute.
            var relative = file.FullName.StartsWith(_root, StringComparison.OrdinalIgnoreCase)
                ? file.FullName.Substring(_root.Length).TrimStart('\\', '/')
                : file.FullName;
            _repository.Ready(trackId, relative.Replace('/', '\\'), file.Length, file.LastWriteTimeUtc);
        }

        public void Failed(long trackId, Exception error)
        {
            _repository.Failed(trackId, error.Message);
        }

        /// <summary>Marks recorded previews whose file is gone; false when <paramref name="shouldPause"/> stopped it first.</summary>
        public bool ReconcileMissingFiles(Func<bool> shouldPause)
        {
            // This is the paging cursor: each page is requested after the highest ServerId seen so
            // far, and an empty page ends the walk. shouldPause is checked before each page, not
            // inside one.
            long after = 0;
            while (true)
            {
                if (shouldPause())
                    return false;
                var page = _repository.CachedFiles(after);
                if (page.Length == 0)
                    return true;
                foreach (var file in page)
                {
                    // Stored backslashes become this platform's separator before the existence
                    // check.
                    var path = Path.Combine(_root, file.RelativePath.Replace('\\', Path.DirectorySeparatorChar));
                    if (!File.Exists(path))
                        _repository.Missing(file.ServerId);
                    after = Math.Max(after, file.ServerId);
                }
            }
        }

        static double StartSeconds(string start)
        {
            // A start time that fails to parse, null included, counts as 0 seconds.
            return TimeSpan.TryParse(start, CultureInfo.InvariantCulture, out var value) ? value.TotalSeconds : 0;
        }
    }
}
