#if !NET
namespace Privelix.LocalStorage;

// net48 has no System.Threading.PeriodicTimer (.NET 6); the members LiveWorkerStatus uses, on Task.Delay.
internal sealed class PeriodicTimer(TimeSpan period) : IDisposable
{
    public async Task<bool> WaitForNextTickAsync(CancellationToken cancellationToken = default)
    {
        await Task.Delay(period, cancellationToken).ConfigureAwait(false);
        return true;
    }

    public void Dispose() { }
}
#endif
