/*
 * Resolves where the program's SQLite files live and hands out connections to them: read-write
 * ones through Open and read-only ones through OpenRead. Each file is set up once per process
 * (WAL, schema migrations) through a Lazy cached in `initialized`. Media catalogs also attach the
 * sibling analysis.db, and `bound` records that its binding to the catalog identity is current.
 * WriteTransaction lets one writer per full path through a per-process semaphore, retries
 * SQLITE_BUSY/SQLITE_LOCKED with jittered backoff, and reports waits and slow writes through
 * events and Trace. The static helpers at the end build commands and canonical catalog keys.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Dapper;
using Microsoft.Data.Sqlite;

namespace Privelix.LocalStorage;
public static class LocalDatabase {
  internal const int LockTimeoutSeconds=1;
  /// <summary>
  /// When the base directory's last folder is "Update" or "Configurator" (any case), its parent is
  /// the root, so C:\App\Update\ yields C:\App; any other base directory is used as is.
  /// </summary>
  public static string InstallationRoot=>Path.GetFileName(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)) is var folder&&(folder.Equals("Update",StringComparison.OrdinalIgnoreCase)||folder.Equals("Configurator",StringComparison.OrdinalIgnoreCase))?Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory))!:AppContext.BaseDirectory;
  public static string DirectoryPath=>Path.Combine(InstallationRoot,"Databases");
  public static string SettingsPath=>Path.Combine(DirectoryPath,"settings.db");
  public static string LibraryPath=>Path.Combine(DirectoryPath,"media-index.db");
  public static string ScannerPath=>Path.Combine(DirectoryPath,"scanner.db");
  public static string AnalysisPath=>Path.Combine(DirectoryPath,"analysis.db");
  /// <summary>
  /// One Lazy per full path, so concurrent first opens run Initialize once. An entry is dropped
  /// when its file is missing, when initialization hits a lock error, or by ResetConnections, and
  /// the next open then initializes again.
  /// </summary>
  static readonly ConcurrentDictionary<string,Lazy<bool>> initialized=new();
  /// <summary>
  /// Media paths whose analysis binding is known to be current; the whole set is cleared whenever
  /// any cached file is found missing.
  /// </summary>
  static readonly ConcurrentDictionary<string,bool> bound=new();
  /// <summary>
  /// The analysis file sits beside the media file: D:\Lib\media-index.db maps to
  /// D:\Lib\analysis.db.
  /// </summary>
  public static string AnalysisPathFor(string mediaPath)=>Path.Combine(Path.GetDirectoryName(Path.GetFullPath(mediaPath))!,"analysis.db");
  /// <summary>
  /// Every file not named scanner.db, analysis.db or settings.db counts as a media catalog and gets
  /// the analysis attachment.
  /// </summary>
  static bool IsMedia(string path)=>!Path.GetFileName(path).Equals("scanner.db",StringComparison.OrdinalIgnoreCase)
    &&!Path.GetFileName(path).Equals("analysis.db",StringComparison.OrdinalIgnoreCase)
    &&!Path.GetFileName(path).Equals("settings.db",StringComparison.OrdinalIgnoreCase);
  public static event Action<string,int>? WriteRetrying;
  public static event Action<string>? WriteDiagnostic;
  public static event Action<string>? WriteCommitted;
  // Surface transient diagnostics without making retrying write paths depend on
  // Local.Diagnostics. The event lets apps add their own log sink; Trace remains
  // available to TraceSource listeners.
  internal static void ReportDiagnostic(string message) { try { WriteDiagnostic?.Invoke(message); } catch {} try { Trace.TraceWarning(message); } catch {} }
  /// <summary>
  /// Owner is read by other threads only to name the active writer in diagnostics; the semaphore
  /// admits one writer at a time.
  /// </summary>
  sealed class WriterGate { public volatile string? Owner; public readonly SemaphoreSlim Semaphore=new(1,1); }
  static readonly ConcurrentDictionary<string,WriterGate> writers=new(StringComparer.OrdinalIgnoreCase);
  /// <summary>
  /// Gives each WriteTransaction call its own wait_id, so diagnostics from one call can be matched
  /// up.
  /// </summary>
  static long waitSequence;
  // SQLite supports one writer.
  // A second local writer normally stops here while SQLite serves the first.
  public static T WriteTransaction<T>(string path,Func<SqliteConnection,SqliteTransaction,T> write,CancellationToken cancellationToken=default,[CallerMemberName]string operation="",[CallerFilePath]string callerFile=""){
    // Normalizing first makes relative and absolute spellings of a file share one gate.
    path=Path.GetFullPath(path);
    var gate=writers.GetOrAdd(path,_=>new());
    // An operation name that already contains a dot is used as is; otherwise the caller's file
    // name is prefixed, so Run called from Scanner.cs becomes "Scanner.Run".
    var source=operation.Contains('.')?operation:$"{Path.GetFileNameWithoutExtension(callerFile)}.{operation}";
    var wait=$"pid={Environment.ProcessId}; thread={Environment.CurrentManagedThreadId} ({Thread.CurrentThread.Name??"unnamed"}); operation={source}; wait_id={Interlocked.Increment(ref waitSequence)}";
    // `reported` keeps the "waiting" diagnostic to one per call across all retries. After the last
    // attempt, a timing line is reported if any wait was reported or any stage took 500 ms or
    // more.
    int retries=0; bool reported=false; var started=Stopwatch.GetTimestamp();
    while(true){
      cancellationToken.ThrowIfCancellationRequested();
      var acquiring=Stopwatch.GetTimestamp();
      // Reset on every attempt; a stage that was never reached stays at 0 in the timing line.
      double localWait=0,databaseWait=0,held=0;
      bool entered=false,retry=false;
      try{
        // Only one local writer waits on SQLite; the rest remain cancellable
        // waiters in this gate rather than each adding connection-pool pressure.
        if(!gate.Semaphore.Wait(0,cancellationToken)){if(!reported){reported=true;ReportDiagnostic($"Database writer waiting: {Path.GetFileName(path)}; {wait}; stage=local writer gate; active local writer={gate.Owner??"finishing"}");}gate.Semaphore.Wait(cancellationToken);}
        // `entered` is set only after the semaphore is held, so the finally releases only what was
        // taken; a cancelled Wait throws without a release.
        entered=true;localWait=Stopwatch.GetElapsedTime(acquiring).TotalMilliseconds;gate.Owner=$"{wait}; stage=acquiring SQLite transaction";
        var transactionRequested=Stopwatch.GetTimestamp();// includes the short statement timeout
        // A busy error from BeginTransaction, the callback or Commit reaches the catch, and the
        // next attempt starts on a fresh connection; disposing the uncommitted transaction rolls
        // it back.
        using var db=Open(path);using var tx=db.BeginTransaction();
        databaseWait=Stopwatch.GetElapsedTime(transactionRequested).TotalMilliseconds;gate.Owner=$"{wait}; stage=holding SQLite transaction";
        var heldAt=Stopwatch.GetTimestamp();try{
        // On a lock error the callback runs again in the next attempt, so any effects it has
        // outside the transaction can happen more than once.
        var value=write(db,tx);
        tx.Commit();
        // Subscriber exceptions are swallowed so a committed write still returns its value.
        try{WriteCommitted?.Invoke(path);}catch{}
        return value;
        }finally{held=Stopwatch.GetElapsedTime(heldAt).TotalMilliseconds;}
      }
      catch(SqliteException e)when(e.SqliteErrorCode==SQLitePCL.raw.SQLITE_BUSY||e.SqliteErrorCode==SQLitePCL.raw.SQLITE_LOCKED){retry=true;if(retries<int.MaxValue)retries++;if(!reported){reported=true;ReportDiagnostic($"Database writer waiting: {Path.GetFileName(path)}; {wait}; stage=SQLite lock; SQLite_code={e.SqliteExtendedErrorCode}");}}
      finally{if(entered){gate.Owner=null;gate.Semaphore.Release();}if(!retry&&(reported||localWait>=500||databaseWait>=500||held>=500))ReportDiagnostic($"Database write timing: {Path.GetFileName(path)}; {wait}; retries={retries}; operation_ms={Stopwatch.GetElapsedTime(started).TotalMilliseconds:F0}; local_wait_ms={localWait:F0}; SQLite_wait_ms={databaseWait:F0}; held_ms={held:F0}");}
      // Reached only after a lock error; any other exception has already left the loop.
      // Subscribers receive the retry count so far.
      try{WriteRetrying?.Invoke(path,retries);}catch{}
      // Backoff grows by 50 ms per retry up to 250 ms, plus 25–74 ms of jitter: the first retry
      // waits 75–124 ms, and from the fifth on it waits 275–324 ms.
      var delay=Math.Min(250,50*Math.Min(retries,5))+Random.Shared.Next(25,75);
      // Wakes for app cancellation even during backoff, otherwise repeated
      // request-timeout retries could keep the web worker busy after its caller left.
      if(cancellationToken.WaitHandle.WaitOne(delay))cancellationToken.ThrowIfCancellationRequested();
    }
  }
  /// <summary>
  /// Adapts a void callback to the generic overload by returning a dummy 0.
  /// </summary>
  public static void WriteTransaction(string path,Action<SqliteConnection,SqliteTransaction> write,CancellationToken cancellationToken=default,[CallerMemberName]string operation="",[CallerFilePath]string callerFile="")=>WriteTransaction<int>(path,(db,tx)=>{write(db,tx);return 0;},cancellationToken,operation,callerFile);
  /// <summary>
  /// Returns the affected row count and takes the diagnostic operation name from the SQL statement.
  /// </summary>
  public static int Write(string path,string sql,params (string,object?)[] args)=>WriteTransaction(path,(db,tx)=>Execute(db,tx,sql,args),operation:SqlStatements.NameOf(sql));
  // Dapper's anonymous member names supply named SQLite parameters.
  public static int WriteCommand(string path,string sql,object parameters)=>WriteTransaction(path,(db,tx)=>db.Execute(sql,parameters,tx),operation:SqlStatements.NameOf(sql));
  // Callers that perform a multi-statement write or stream rows open
  // one SQLite connection, not one per statement. Callers remain responsible
  // for disposing transactions and readers. The first open initializes the file.
  // Lock errors are retried here with a short backoff.
  public static SqliteConnection Open(string path,[CallerMemberName]string operation="",[CallerFilePath]string callerFile="")
  {
    // Normalized so that cache keys in `initialized` and `bound` match for every spelling of a
    // path.
    path=Path.GetFullPath(path);
    int retried=0;
    while(true){
      try{
        // Initialization sits inside the retry loop, so a lock error during it removes the failed
        // Lazy and the next pass tries again.
        EnsureInitialized(path);
        var db=Connect(path);
        // If binding fails, the connection is disposed before rethrowing; a lock error from it is
        // still retried by the catch below.
        try{if(IsMedia(path))BindAnalysis(db,path);return db;}catch{db.Dispose();throw;}
      }catch(SqliteException e)when(e.SqliteErrorCode==SQLitePCL.raw.SQLITE_BUSY||e.SqliteErrorCode==SQLitePCL.raw.SQLITE_LOCKED){
        // Only the first lock error of a call is reported.
        if(retried==0)ReportDiagnostic($"Database open waiting: {Path.GetFileName(path)}; pid={Environment.ProcessId}; thread={Environment.CurrentManagedThreadId}; operation={Path.GetFileNameWithoutExtension(callerFile)}.{operation}; SQLite_code={e.SqliteExtendedErrorCode}");
        if(retried<int.MaxValue)retried++;
        try{WriteRetrying?.Invoke(path,retried);}catch{}
        // Same backoff schedule as WriteTransaction, but this is a plain sleep that no
        // cancellation token can interrupt.
        Thread.Sleep(Math.Min(250,50*Math.Min(retried,5))+Random.Shared.Next(25,75));
      }
    }
  }
  // Reads never wait behind a writer.
  public static SqliteConnection OpenRead(string path){
    // Read-only, pooled, with the same one-second lock timeout; this path does not go through
    // EnsureInitialized first.
    var db=new SqliteConnection(new SqliteConnectionStringBuilder{DataSource=Path.GetFullPath(path),Mode=SqliteOpenMode.ReadOnly,Pooling=true,DefaultTimeout=LockTimeoutSeconds}.ToString());
    try{
      db.Open();Execute(db,null,SqlStatements.Get("Connection.AllowTemp"));
      var current=Convert.ToInt32(Scalar(db,null,SqlStatements.Get("Schema.ReadVersion")));
      // The last entry of the file's migration list gives the version this build expects.
      int expected=SchemaMigrations.ForDatabase(path)[^1].Version;
      if(current>expected)throw new InvalidOperationException("This database requires a newer HomeServer. Existing data was not changed.");
      // An older schema is migrated by briefly opening a read-write connection, then the read-only
      // open starts over.
      if(current<expected){db.Dispose();using(Open(path)){}return OpenRead(path);}
      if(IsMedia(path)){
        AttachAnalysis(db,path,readOnly:true);string key=Path.GetFullPath(path);
        // A stale binding is repaired by opening a read-write connection, which runs BindAnalysis;
        // otherwise the path is marked bound so later opens skip the check.
        if(!bound.ContainsKey(key)&&NeedsAnalysisBinding(db)){using(Open(path)){}}else bound.TryAdd(key,true);
      }
      // Read-only mode is set last, after the analysis attach.
      Execute(db,null,SqlStatements.Get("Connection.ReadOnly"));
      return db;
    }catch{db.Dispose();throw;}
  }
  static SqliteConnection Connect(string path)
  {
    // ReadWriteCreate creates the file if it is missing.
    var db=new SqliteConnection(new SqliteConnectionStringBuilder{DataSource=path,Mode=SqliteOpenMode.ReadWriteCreate,Pooling=true,DefaultTimeout=LockTimeoutSeconds}.ToString());
    try{
      db.Open();
      Execute(db,null,SqlStatements.Get("Connection.Configure"));
      // Every read-write media connection, including the one Initialize uses, attaches the
      // analysis file.
      if(IsMedia(path))AttachAnalysis(db,path);
      return db;
    }catch{db.Dispose();throw;}
  }
  // A rarely contended file setup covers PRAGMAs and schema migrations;
  // hot reads and writes get the already-migrated connection.
  static bool Initialize(string path)
  {
    // Creates the database folder on first use.
    Directory.CreateDirectory(Path.GetDirectoryName(path)!);
    using var db=Connect(path);
    Execute(db,null,SqlStatements.Get("Connection.EnableWal"));
    SchemaMigrations.Apply(db,SchemaMigrations.ForDatabase(path));
    // The returned true only serves as the Lazy's value.
    if(IsMedia(path)){Execute(db,null,SqlStatements.Get("Connection.AnalysisViews"));BindAnalysis(db,path);}return true;
  }
  static void EnsureInitialized(string path){
    // A deleted file loses its cached initialization, so a recreated file is migrated again.
    if(!File.Exists(path)){initialized.TryRemove(path,out _);bound.Clear();}
    var ready=initialized.GetOrAdd(path,p=>new(()=>Initialize(p)));
    // Lazy keeps a thrown exception, so a lock failure must evict the entry to allow a retry. The
    // key-value removal only matches this exact Lazy, so a newer one added by another thread
    // survives. Other exceptions stay cached.
    try{_=ready.Value;}catch(SqliteException e)when(e.SqliteErrorCode==SQLitePCL.raw.SQLITE_BUSY||e.SqliteErrorCode==SQLitePCL.raw.SQLITE_LOCKED){((ICollection<KeyValuePair<string,Lazy<bool>>>)initialized).Remove(new KeyValuePair<string,Lazy<bool>>(path,ready));throw;}
  }
  static void AttachAnalysis(SqliteConnection db,string mediaPath,bool readOnly=false){
    string analysis=AnalysisPathFor(mediaPath);
    // A read-only snapshot only checks an existing analysis file;
    // otherwise the file is initialized, and created if missing.
    if(readOnly&&File.Exists(analysis)){if(!initialized.ContainsKey(analysis))using(OpenRead(analysis)){}}
    else EnsureInitialized(analysis);
    // Pooled connections can already have "analysis" attached; column 1 of the database list holds
    // each name.
    bool attached=false;using(var command=Command(db,null,SqlStatements.Get("Connection.Databases")))using(var reader=command.ExecuteReader())while(reader.Read())if(reader.GetString(1)=="analysis")attached=true;
    if(attached)return;
    Execute(db,null,SqlStatements.Get("Connection.AttachAnalysis"),("$path",analysis));
    // The analysis views are created only once the main schema is at version 10 or later.
    if(Convert.ToInt32(Scalar(db,null,SqlStatements.Get("Schema.ReadVersion")))>=10)
      Execute(db,null,SqlStatements.Get("Connection.AnalysisViews"));
  }
  // A scan may have replaced media-index.db wholesale, so the catalog identity
  // is compared with the one the analysis file was bound to.
  static bool NeedsAnalysisBinding(SqliteConnection db)=>Convert.ToInt32(Scalar(db,null, SqlStatements.Get("Schema.ReadVersion")))>=10&&!Equals(Scalar(db,null, SqlStatements.Get("Analysis.CatalogIdentity")),Scalar(db,null, SqlStatements.Get("AnalysisSettings.Read"),("$key","catalog_identity")));
  /// <summary>
  /// Runs in one transaction. If a different identity was recorded, the old binding is invalidated;
  /// with no identity recorded yet, the identity is only stored. The path is marked bound only
  /// after commit.
  /// </summary>
  static void BindAnalysis(SqliteConnection db,string mediaPath){
    mediaPath=Path.GetFullPath(mediaPath);
    if(bound.ContainsKey(mediaPath))return;
    if(!NeedsAnalysisBinding(db)){bound.TryAdd(mediaPath,true);return;}
    using var tx=db.BeginTransaction();var identity=(string?)Scalar(db,tx,SqlStatements.Get("Analysis.CatalogIdentity"))!;
    var current=Scalar(db,tx,SqlStatements.Get("AnalysisSettings.Read"),("$key","catalog_identity")) as string;
    if(current!=identity){if(current is not null)Execute(db,tx,SqlStatements.Get("Analysis.InvalidateBinding"));
      Execute(db,tx,SqlStatements.Get("AnalysisSettings.Write"),("$key","catalog_identity"),("$value",identity));}
    tx.Commit();bound.TryAdd(mediaPath,true);
  }
  // Pooling avoids per-page connection startup, but an external database replace
  // must not reuse a handle to the unlinked previous file or old catalog identity.
  internal static void ResetConnections(string mediaPath){SqliteConnection.ClearAllPools();mediaPath=Path.GetFullPath(mediaPath);bound.TryRemove(mediaPath,out _);initialized.TryRemove(mediaPath,out _);initialized.TryRemove(AnalysisPathFor(mediaPath),out _);}
  /// <summary>
  /// Unlike Execute and Scalar, parameter names are added as written; null becomes DBNull, and the
  /// timeout comes from the connection.
  /// </summary>
  public static SqliteCommand Command(SqliteConnection db,SqliteTransaction? tx,string sql,params (string,object?)[] args){
    var command=db.CreateCommand();
    command.Transaction=tx;command.CommandTimeout=db.DefaultTimeout;command.CommandText=sql;foreach(var (name,value) in args)command.Parameters.AddWithValue(name,value??DBNull.Value);return command;
  }
  // Parameter names may carry a $, : or @ prefix; it is trimmed before Dapper binds them.
  public static int Execute(SqliteConnection db,SqliteTransaction? tx,string sql, params (string,object?)[]args)=>SqlMapper.Execute(db,sql,Parameters(args),tx,db.DefaultTimeout);
  public static object? Scalar(SqliteConnection db,SqliteTransaction? tx,string sql, params (string,object?)[]args)=>SqlMapper.ExecuteScalar(db,sql,Parameters(args),tx,db.DefaultTimeout);
  static DynamicParameters Parameters((string,object?)[]args){var result=new DynamicParameters();foreach(var (name,value) in args)result.Add(name.TrimStart('$','@',':'),value);return result;}
  // Catalog rows key a file by its parent folder and file name.
  public static string RelativeLibraryPath(string path)
  {
    // Null or empty input is returned unchanged.
    if(string.IsNullOrEmpty(path))return path;
    var parts=path.Replace('/','\\').Split('\\',StringSplitOptions.RemoveEmptyEntries);
    // "C:/Lib/Album/track.mp3" gives "Album\track.mp3"; a single segment is returned alone.
    return parts.Length>=2?parts[^2]+"\\"+parts[^1]:parts.LastOrDefault()??"";
  }
  // Conversion and scan exclusions share a filename/root canonical form so
  // slashes, ".json", and "_final" cannot diverge.
  public static string Key(string path)
  {
    var parts=path.Replace('/','\\').Split('\\',StringSplitOptions.RemoveEmptyEntries);
    // Input made only of slashes has no segments and is rejected.
    if(parts.Length==0)throw new ArgumentException("A catalog identifier is required.",nameof(path));
    string name=parts[^1],parent=parts.Length<2?"":parts[^2];
    // ".json" names gain "_toprocess": "Shows/ep1.json" gives "shows\ep1_toprocess".
    if(name.EndsWith(".json",StringComparison.OrdinalIgnoreCase))name=name[..^5]+"_toprocess";
    else if(name.EndsWith(".mp3",StringComparison.OrdinalIgnoreCase))name=name[..^4];
    // "_final" is rewritten: "Shows\ep1_final.mp3" loses ".mp3", then becomes "ep1_final" and then
    // "ep1_toprocess".
    if(name.EndsWith("_final",StringComparison.OrdinalIgnoreCase))name=name[..^6]+"_toprocess";
    // Any other name gets the suffix, so "ep1" and "ep1_toprocess" produce the same key.
    if(!name.EndsWith("_toprocess",StringComparison.OrdinalIgnoreCase))name+="_toprocess";
    return (parent.Length==0?name:parent+"\\"+name).ToLowerInvariant();
  }
  // A full-path key, compared case-insensitively on Windows.
  public static string SourceKey(string path)=>OperatingSystem.IsWindows()?Path.GetFullPath(path).ToUpperInvariant():Path.GetFullPath(path);
}
