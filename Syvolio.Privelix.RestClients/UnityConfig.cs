/*
 * Binds each controller interface to its REST client in the shared container, ten bindings in all,
 * each made through UnityContainer.RegisterType so every client is held as a single
 * container-owned instance.
 */
using Syvolio.Privelix.Client.Interfaces;
namespace Syvolio.Privelix.RestClients
{
    public static class UnityConfig
    {
        /// <summary>
        /// Must run before UnityContainer.Get is asked for any of these interfaces, because Unity
        /// cannot construct an interface that has no mapping.
        /// </summary>
        public static void Register()
        {
            UnityContainer.RegisterType<IRgController, RgControllerClient>();
            UnityContainer.RegisterType<IiTunesController, iTunesControllerClient>();
            UnityContainer.RegisterType<ILibraryController, LibraryControllerClient>();
            UnityContainer.RegisterType<ILibscanController, LibscanControllerClient>();
            UnityContainer.RegisterType<ILogController, LogControllerClient>();
            UnityContainer.RegisterType<IPlaylistController, PlaylistControllerClient>();
            UnityContainer.RegisterType<ISecurityController, SecurityControllerClient>();
            UnityContainer.RegisterType<IUploadController, UploadControllerClient>();
 UnityContainer.RegisterType<IUtilsController, UtilsControllerClient>();
            

            UnityContainer.RegisterType<IArtworkController, ArtworkControllerClient>();
        }
    }
}
