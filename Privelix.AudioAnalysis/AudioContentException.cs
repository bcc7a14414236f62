namespace Privelix.AudioAnalysis;

using System.IO;

/// <summary>The input file cannot supply acceptable audio content.</summary>
public sealed class AudioContentException(string message) : IOException(message);
