/*
 * Brings each local SQLite database up to its newest schema. The migration list is chosen by the
 * database's file name, and each entry pairs an embedded upgrade statement with a statement that
 * sets the version. Apply checks that the list numbers run 1..n, then works inside one
 * transaction: it applies only the versions above the stored one, checks the stored version after
 * each step, logs history, and commits once at the end. If any step throws, the transaction is
 * disposed without a commit, so nothing is changed.
 */
using Microsoft.Data.Sqlite;
namespace Privelix.LocalStorage;
/// <summary>
/// The two string fields are embedded statement names, not SQL text.
/// </summary>
public sealed record SchemaMigration(int Version,string Statement,string VersionStatement);
public static class SchemaMigrations
{
    private static readonly SchemaMigration[]library=[new(1,"Schema.Library.v1","Schema.SetVersion"),new(2,"Schema.Library.v2","Schema.SetVersion2"),new(3,"Schema.Library.v3","Schema.SetVersion3"),new(4,"Schema.Library.v4","Schema.SetVersion4"),new(5,"Schema.Library.v5","Schema.SetVersion5"),new(6,"Schema.Library.v6","Schema.SetVersion6"),new(7,"Schema.Library.v7","Schema.SetVersion7"),new(8,"Schema.Library.v8","Schema.SetVersion8"),new(9,"Schema.Library.v9","Schema.SetVersion9"),new(10,"Schema.Library.v10","Schema.SetVersion10"),new(11,"Schema.Library.v11","Schema.SetVersion11"),new(12,"Schema.Library.v12","Schema.SetVersion12"),new(13,"Schema.Library.v13","Schema.SetVersion13"),new(14,"Schema.Library.v14","Schema.SetVersion14")];
    private static readonly SchemaMigration[]analysis=[new(1,"Schema.Analysis.v1","Schema.SetVersion"),new(2,"Schema.Analysis.v2","Schema.SetVersion2")];
    private static readonly SchemaMigration[]settings=[new(1,"Schema.Settings.v1","Schema.SetVersion")];
    private static readonly SchemaMigration[]scanner=[new(1,"Schema.Scanner.v1","Schema.SetVersion"),new(2,"Schema.Scanner.v2","Schema.SetVersion2"),new(3,"Schema.Scanner.v3","Schema.SetVersion3"),new(4,"Schema.Scanner.v4","Schema.SetVersion4")];
    /// <summary>
    /// Matches the file name without regard to case. Any name other than the three listed uses the
    /// library list; for example, "Scanner.DB" maps to scanner, while "music.db" maps to library.
    /// </summary>
    public static IReadOnlyList<SchemaMigration>ForDatabase(string path)=>Path.GetFileName(path).ToLowerInvariant() switch{"scanner.db"=>scanner,"analysis.db"=>analysis,"settings.db"=>settings,_=>library};
    public static void Apply(SqliteConnection db,IReadOnlyList<SchemaMigration>migrations){
        // Rejects an empty list, duplicate versions, or any list that is not exactly 1..n in
        // order; for example, [1,2,4] fails.
        if(migrations.Count==0||migrations.Select(m=>m.Version).Distinct().Count()!=migrations.Count||!migrations.Select(m=>m.Version).SequenceEqual(Enumerable.Range(1,migrations.Count)))
            throw new InvalidOperationException("Schema migrations must be consecutive and ordered, starting at version 1.");
        using var tx=db.BeginTransaction();
        var current=Convert.ToInt32(LocalDatabase.Scalar(db,tx,SqlStatements.Get("Schema.ReadVersion")));
        if(current>migrations[^1].Version)throw new InvalidOperationException("This database requires a newer HomeServer. Existing data was not changed.");
        LocalDatabase.Execute(db,tx,SqlStatements.Get("Schema.EnsureHistory"));
        foreach(var m in migrations){
            // For example, with a stored version of 12 and the library list, only v13 and then v14
            // run.
            if(m.Version>current){
                LocalDatabase.Execute(db,tx,SqlStatements.Get(m.Statement));
                LocalDatabase.Execute(db,tx,SqlStatements.Get(m.VersionStatement));
                var observed=Convert.ToInt32(LocalDatabase.Scalar(db,tx,SqlStatements.Get("Schema.ReadVersion")));
                if(observed!=m.Version)throw new InvalidOperationException("Schema migration did not set its expected version: "+m.Statement);
                current=observed;
            }
            // A history row is written for every migration on every call, including migrations
            // that were already applied.
            LocalDatabase.Execute(db,tx,SqlStatements.Get("Schema.RecordHistory"),("$version",m.Version),("$name",m.Statement),("$ticks",DateTime.UtcNow.Ticks));
        }
        tx.Commit();
    }
}
