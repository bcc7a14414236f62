namespace Syvolio.HomeDJ.Client.UnEncrypted
{
    /// <summary>
    /// Kinds of database upload. The names used by the DbSave program (Full, Incremental,
    /// AnalysisIncremental) and by ProcessStarter (DbFull, DbAnalysis) stand for the same
    /// uploads as the wire names of TcpFileUploadTypesExt.Stringitify.
    /// </summary>
    public enum TcpFileUploadTypes
    {
        ReplayGain,
        Database_Zip,
        Database_New,
        Database_Analysis,
        Full = Database_Zip,
        Incremental = Database_New,
        AnalysisIncremental = Database_Analysis,
        DbFull = Database_Zip,
        DbAnalysis = Database_Analysis
    }
}
