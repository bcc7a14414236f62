namespace Syvolio.HomeDJ.Client.Shared
{
    /// <summary>Named by an alias in the service library (WSClient.cs); no member of it is used.</summary>
    public static class CommonProxy
    {
    }
}
