namespace Privelix.AudioAnalysis;

using System.IO;

/// <summary>The source holds no audio at the requested window.</summary>
public sealed class AudioWindowUnavailableException(string message) : IOException(message);
