/*
 * Positional record carrying a batch id, a full flag, metadata strings and an analysis flag.
 */
namespace Privelix.LocalStorage;
public sealed record SyncSnapshot(string BatchId,bool Full,IReadOnlyList<string>Metadata,bool Analysis=false);
