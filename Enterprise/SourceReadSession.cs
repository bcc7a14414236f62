namespace Enterprise
{
    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Threading;

    /// <summary>
    /// One logon to a library root's share, kept while reads under that root go on, with counters of the
    /// reads made through it. Bind() makes it the current session of the calling thread.
    /// </summary>
    public sealed class SourceReadSession : IDisposable
    {
        [ThreadStatic]
        private static SourceReadSession _current;

        private readonly NetworkCredential _credential;
        private readonly string _share;
        private readonly object _gate = new object();
        private Impersonator _logon;
        private int _logonCount, _openCount, _metadataReads;
        private long _openTicks, _metadataTicks;

        public SourceReadSession(string root, NetworkCredential credential)
        {
            Root = root;
            _credential = credential;
            _share = Utilities.GetUNCShare(root);
        }

        public static SourceReadSession Current
        {
            get { return _current; }
        }

        public string Root { get; private set; }
        public int LogonCount { get { return _logonCount; } }
        public int OpenCount { get { return _openCount; } }
        public double OpenSeconds { get { return TimeSpan.FromTicks(Interlocked.Read(ref _openTicks)).TotalSeconds; } }
        public int MetadataReads { get { return _metadataReads; } }
        public double MetadataSeconds { get { return TimeSpan.FromTicks(Interlocked.Read(ref _metadataTicks)).TotalSeconds; } }

        public IDisposable Bind()
        {
            var binding = new Binding(_current);
            _current = this;
            return binding;
        }

        internal T Run<T>(string path, NetworkCredential credential, Func<T> read, bool open)
        {
            var onRoot = _share != null && string.Equals(_share, Utilities.GetUNCShare(path), StringComparison.OrdinalIgnoreCase);
            if (onRoot && (_credential ?? credential) != null)
            {
                lock (_gate)
                {
                    if (_logon == null)
                    {
                        _logon = new Impersonator("SourceReadSession", _credential ?? credential, Root);
                        _logonCount++;
                    }
                }
            }
            var watch = Stopwatch.StartNew();
            try
            {
                using (onRoot ? null : new Impersonator("SourceFile", credential, path))
                    return read();
            }
            finally
            {
                if (open)
                {
                    Interlocked.Increment(ref _openCount);
                    Interlocked.Add(ref _openTicks, watch.Elapsed.Ticks);
                }
                else
                {
                    Interlocked.Increment(ref _metadataReads);
                    Interlocked.Add(ref _metadataTicks, watch.Elapsed.Ticks);
                }
            }
        }

        public void Dispose()
        {
            lock (_gate)
            {
                if (_logon != null)
                    _logon.Dispose();
                _logon = null;
            }
            if (_current == this)
                _current = null;
        }

        private sealed class Binding : IDisposable
        {
            private readonly SourceReadSession _previous;

            public Binding(SourceReadSession previous)
            {
                _previous = previous;
            }

            public void Dispose()
            {
                _current = _previous;
            }
        }
    }
}
