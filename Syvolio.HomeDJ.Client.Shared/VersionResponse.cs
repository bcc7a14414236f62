namespace Syvolio.HomeDJ.Client.Shared
{
    /// <summary>Reply to the relayed CheckVersion command.</summary>
    public class VersionResponse
    {
        public bool IsLocked { get; set; }
        public string Message { get; set; }
    }
}
