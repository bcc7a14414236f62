namespace Syvolio.HomeDJ.LibraryScanner;
// What one discovery walk of a configured root saw, with the source session's counters.
internal sealed record DiscoveryStatistics(int Directories, int Files, TimeSpan Elapsed, int LogonCount, int OpenCount, double OpenSeconds, int MetadataReads, double MetadataSeconds);
