using Privelix.LocalStorage;

namespace Privelix.AudioAnalysis;

/// <summary>A user-facing mix request.</summary>
/// <param name="Count">The number of tracks to request before the engine clamps it.</param>
/// <param name="Style">The Style slider, from 0 through 100.</param>
/// <param name="Variety">The Variety slider, from 0 through 100.</param>
/// <param name="MatchGenre">Whether seed matches are restricted to the seed music genre.</param>
/// <param name="RejectRecent">The implementation-defined recent-rejection setting from NaviDrome-style UIs (0 through 3).</param>
public sealed record MixOptions(
    int Count = 50,
    int Style = 20,
    int Variety = 0,
    bool MatchGenre = false,
    int RejectRecent = 0);
