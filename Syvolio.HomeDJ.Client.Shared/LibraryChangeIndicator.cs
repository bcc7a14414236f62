using Privelix.LocalStorage;

namespace Syvolio.HomeDJ.Client.Shared
{
    public sealed class LibraryChangeIndicator
    {
        public static LibraryChangeIndicator Current { get; } = new LibraryChangeIndicator();

        /// <summary>Library changes were queued or sent but the server has not confirmed them yet.</summary>
        public bool IsChanged => LibraryStore.Current.HasUnacknowledgedChanges();
    }
}
