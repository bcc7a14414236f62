/*
 * Keeps scan-run state in a SQLite database through one shared repository instance, and reports
 * live status as it goes. ScannerStore forwards each call to that instance; Progress, End and
 * SetSetting also publish updates through LiveWorkerStatus. ScanStateRepository uses the file
 * given to it, or LocalDatabase.ScannerPath when none is given, and runs named statements loaded
 * through SqlStatements. Begin must come first, because it sets RunId: Progress and End do nothing
 * while RunId is 0, and Queue, Claim, Renew, Complete and Error all write against the current
 * RunId.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Data.Sqlite;
namespace Privelix.LocalStorage;
public static class ScannerStore
{
    public static IScanStateRepository Current { get; } = new ScanStateRepository();
    public const string MetadataScanCompleteSetting = "metadata_scan_complete";
    public static long RunId=>Current.RunId;
    public static void Begin(string mode)=>Current.Begin(mode);
    /// <summary>
    /// The live status is published before the progress row is written, under the "libscan" source.
    /// </summary>
    public static void Progress(string phase,int total,int current){LiveWorkerStatus.Progress(new LiveProgress(phase,total,current,true),"libscan");Current.Progress(phase,total,current);}
    public static(string Phase,int Total,int Current)?Progress()=>Current.Progress();
    /// <summary>
    /// The run is closed in storage first, and only then is the live worker status marked finished.
    /// </summary>
    public static void End(string state){Current.End(state);LiveWorkerStatus.Finished();}
    public static void Queue(IEnumerable<TrackWorkItem> tracks)=>Current.Queue(tracks);
    public static string Claim(long trackId)=>Current.Claim(trackId);
    public static void Renew(long trackId,string owner)=>Current.Renew(trackId,owner);
    public static void Complete(long trackId,string owner,string? error)=>Current.Complete(trackId,owner,error);
    public static void Error(string path,string message,string category="metadata")=>Current.Error(path,message,category);
    public static string?Setting(string key)=>Current.Setting(key);
    public static void SetSetting(string key,string value)
    {
        // The value must be two space-separated integers, read as total then current. For example,
        // "10 3" publishes total 10 and current 3 with the flag true; any other value publishes 0,
        // 0 and false.
        if(key=="preview_progress"){
            var r=value.Split(' ',StringSplitOptions.RemoveEmptyEntries);
            LiveWorkerStatus.Progress(r.Length==2&&int.TryParse(r[0],out _)&&int.TryParse(r[1],out _)
                ?new LiveProgress("Generating Preview Files",int.Parse(r[0]),int.Parse(r[1]),true)
                :new LiveProgress("Generating Preview Files",0,0,false),"preview");
        }else if(key=="replaygain_counts"){
            var r=value.Split(' ',StringSplitOptions.RemoveEmptyEntries);
            // The two numbers are passed as ready then processed, in the total and current slots.
            // A malformed value publishes nothing but is still stored below.
            if(r.Length==2&&int.TryParse(r[0],out var ready)&&int.TryParse(r[1],out var processed))LiveWorkerStatus.Progress(new LiveProgress("ReplayGain",ready,processed,true),"replaygain");
        }else if(key=="replaygain_progress"&&int.TryParse(value,out var percent))LiveWorkerStatus.Progress(new LiveProgress("Analyzing ReplayGain",100,Math.Clamp(percent,0,100),percent<100),"replaygain");
        // Every key is stored, whether or not it also produced a live update.
        Current.SetSetting(key,value);
    }
}
public sealed class ScanStateRepository(string? path=null) : IScanStateRepository
{
    private readonly string databasePath=path??LocalDatabase.ScannerPath;
    /// <summary>
    /// Stays 0 until Begin succeeds on this instance.
    /// </summary>
    public long RunId{get;private set;}
    private void WriteRequest(string statement)=>LocalDatabase.Write(databasePath,SqlStatements.Get(statement));
    public void RequestScan()=>WriteRequest("Scanner.RequestScan");
    public void CancelRequest()=>WriteRequest("Scanner.CancelRequest");
    public void SuspendRequest()=>WriteRequest("Scanner.SuspendRequest");
    /// <summary>
    /// Returns false without creating the database when the file is absent. Otherwise it checks and
    /// re-issues the request inside one write transaction, so a concurrent writer cannot act
    /// between the check and the write.
    /// </summary>
    public bool RestoreInterruptedRequest()
    {
        if(!File.Exists(databasePath))return false;
        return LocalDatabase.WriteTransaction(databasePath,(db,tx)=>{
            var needed=Convert.ToInt64(LocalDatabase.Scalar(db,tx,SqlStatements.Get("Scanner.ResumeNeeded")))!=0;
            if(needed)LocalDatabase.Execute(db,tx,SqlStatements.Get("Scanner.RequestScan"));
            return needed;
        });
    }
    public void Begin(string mode)
    {
        // Marking earlier runs interrupted, recovering their work, inserting the new run and
        // reading its id all share one transaction. The id is therefore read right after this
        // run's insert, on the same connection.
        RunId=LocalDatabase.WriteTransaction(databasePath,(db,tx)=>{
            LocalDatabase.Execute(db,tx,SqlStatements.Get("Scanner.InterruptPrevious"),("$now",DateTime.UtcNow.Ticks));
            LocalDatabase.Execute(db,tx,SqlStatements.Get("Work.Recover"));
            using var process=Process.GetCurrentProcess();
            LocalDatabase.Execute(db,tx,SqlStatements.Get("Scanner.Begin"),("$mode",mode),("$now",DateTime.UtcNow.Ticks),("$pid",process.Id),("$started",process.StartTime.ToUniversalTime().Ticks));
            return Convert.ToInt64(LocalDatabase.Scalar(db,tx,SqlStatements.Get("Connection.LastInsertId")));
        });
    }
    public void Progress(string phase,int total,int current)
    {
        // Calls made before Begin are dropped rather than written against a run id of 0.
        if(RunId==0)return;
        LocalDatabase.Write(databasePath,SqlStatements.Get("Scanner.Progress"),("$phase",phase),("$total",total),("$current",current),("$id",RunId));
    }
    public(string Phase,int Total,int Current)?Progress()
    {
        // Returns null when the database file is absent or when the query returns no row.
        if(!File.Exists(databasePath))return null;
        using var db=LocalDatabase.OpenRead(databasePath);
        using var command=LocalDatabase.Command(db,null,SqlStatements.Get("Scanner.ReadProgress"));
        using var reader=command.ExecuteReader();return reader.Read()?(reader.GetString(0),reader.GetInt32(1),reader.GetInt32(2)):null;
    }
    public void End(string state)
    {
        if(RunId==0)return;
        LocalDatabase.Write(databasePath,SqlStatements.Get("Scanner.End"),("$state",state),("$now",DateTime.UtcNow.Ticks),("$id",RunId));
    }
    public void Queue(IEnumerable<TrackWorkItem> tracks)
    {
        // Tracks are written in transactions of 200. For example, 450 tracks make batches of 200,
        // 200 and 50. If a later batch fails, the batches already committed stay written.
        foreach(var batch in tracks.Chunk(200))
            LocalDatabase.WriteTransaction(databasePath,(db,tx)=>{
                foreach(var track in batch)LocalDatabase.Execute(db,tx,SqlStatements.Get("Work.Enqueue"),("$scan",RunId),("$track",track.Id),("$key",LocalDatabase.Key(track.Path)));
            });
    }
    public string Claim(long trackId)
    {
        // Each claim gets a fresh 32-hex-digit owner token and a lease that ends five minutes from
        // now. Renew and Complete must pass this same token.
        var owner=Guid.NewGuid().ToString("N");
        // Anything other than exactly one row reported by the write is treated as another owner
        // already holding the track.
        if(LocalDatabase.Write(databasePath,SqlStatements.Get("Work.Claim"),("$owner",owner),("$until",DateTime.UtcNow.AddMinutes(5).Ticks),("$scan",RunId),("$track",trackId),("$now",DateTime.UtcNow.Ticks))!=1)
            throw new InvalidOperationException("Analysis work is already owned: "+trackId);
        return owner;
    }
    /// <summary>
    /// Pushes the lease to five minutes from now. The write's result is ignored, so a renewal that
    /// matches nothing does not raise an error.
    /// </summary>
    public void Renew(long trackId,string owner)=>LocalDatabase.Write(databasePath,SqlStatements.Get("Work.Renew"),("$until",DateTime.UtcNow.AddMinutes(5).Ticks),("$scan",RunId),("$track",trackId),("$owner",owner));
    /// <summary>
    /// A null error records the state "complete"; any error text records "failed".
    /// </summary>
    public void Complete(long trackId,string owner,string?error)=>LocalDatabase.Write(databasePath,SqlStatements.Get("Work.Complete"),("$state",error is null?"complete":"failed"),("$error",error),("$scan",RunId),("$track",trackId),("$owner",owner));
    /// <summary>
    /// Before any run has begun, the scan column is written as null rather than 0.
    /// </summary>
    public void Error(string path,string message,string category="metadata")=>LocalDatabase.Write(databasePath,SqlStatements.Get("Scanner.RecordError"),("$scan",RunId==0?null:(object)RunId),("$path",path),("$message",message),("$category",category),("$now",DateTime.UtcNow.Ticks));
    public string? Setting(string key)
    {
        if(!File.Exists(databasePath))return null;
        using var db=LocalDatabase.OpenRead(databasePath);
        // A missing setting, or a value that is not a string, comes back as null.
        return LocalDatabase.Scalar(db,null,SqlStatements.Get("Scanner.ReadSetting"),("$key",key)) as string;
    }
    public void SetSetting(string key,string value)=>LocalDatabase.Write(databasePath,SqlStatements.Get("Scanner.WriteSetting"),("$key",key),("$value",value));
}
