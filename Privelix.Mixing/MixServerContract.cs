/*
 * JSON shapes exchanged with the local mix server: a status reply and a mix request.
 */
using Privelix.AudioAnalysis;

namespace Privelix.Mixing;

public sealed record MixServerStatus(int MixableSongs, bool Ready);

public sealed record MixRequest(string[] Seeds, MixOptions Options);
