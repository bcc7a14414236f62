/*
 * Immutable record types for live counters and progress state.
 */
namespace Privelix.LocalStorage;

public sealed record LiveCounters(int Total, int Ready, int Remaining, string Status);
public sealed record LiveProgress(string Phase, int Total, int Current, bool Active = true);
