/*
 * Loads SQL text from embedded resources named "Privelix.LocalStorage.Sql.<name>.sql". It caches
 * the text by name and keeps a reverse map from text to name.
 */
using System.Collections.Concurrent;
namespace Privelix.LocalStorage;
public static class SqlStatements
{
    private static readonly ConcurrentDictionary<string,string>statements=new(StringComparer.Ordinal);
    private static readonly ConcurrentDictionary<string,string>names=new(StringComparer.Ordinal);
    /// <summary>
    /// Text that did not come from Get is named "SQL.Write".
    /// </summary>
    internal static string NameOf(string sql)=>names.TryGetValue(sql,out var name)?name:"SQL.Write";
    public static string Get(string name)=>statements.GetOrAdd(name,key=>{
        using var stream=typeof(SqlStatements).Assembly.GetManifestResourceStream("Privelix.LocalStorage.Sql."+key+".sql")
            ??throw new InvalidOperationException("Missing embedded SQL statement: "+key);
        using var reader=new System.IO.StreamReader(stream);
        var sql=reader.ReadToEnd();
        // When two resources hold identical text, the first name loaded is kept.
        names.TryAdd(sql,key);
        return sql;
    });
}
