namespace Privelix.LocalStorage;
/// <summary>
/// Buffers source observations so a scan can persist them in batches
/// instead of persisting each file separately.
/// </summary>
public sealed class SourceObservationBatch(Action<IEnumerable<SourceObservation>,long> persist,long scanId):IDisposable
{
    private const int BatchSize=200;
    private readonly List<SourceObservation>pending=new(BatchSize);
    public SourceObservationBatch(IScanIndexRepository repository,long scanId):this(repository.ObserveFiles,scanId){}
    public void Add(SourceObservation observation){
        pending.Add(observation);
        if(pending.Count==BatchSize)Flush();
    }
    public void Flush(){
        if(pending.Count==0)return;
        persist(pending.ToArray(),scanId);
        pending.Clear();
    }
    public void Dispose()=>Flush();
}
