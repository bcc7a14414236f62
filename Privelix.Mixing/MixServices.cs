using Privelix.AudioAnalysis;

namespace Privelix.Mixing;

/// <summary>Synchronous mix requests to the local MixServer for the home server's command handlers.</summary>
public sealed class MixServices
{
    readonly MixServiceClient client = new();

    public IEnumerable<string> Mix(string[] keys, int count, int style, int variety, bool matchGenre, int rejectRecent)
        => client.Mix(keys, new MixOptions(count, style, variety, matchGenre, rejectRecent)).GetAwaiter().GetResult();
}
