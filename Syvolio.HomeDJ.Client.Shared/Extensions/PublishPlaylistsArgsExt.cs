using Syvolio.Privelix.Client.Interfaces;

namespace Syvolio.HomeDJ.Client.Shared.Extensions
{
    public static class PublishPlaylistsArgsExt
    {
        /// <summary>Sends the playlists to the central server; returns its reply.</summary>
        public static string Publish(this PublishPlaylistsArgs args)
        {
            using (var api = new WebApiClient<IPlaylistController>())
            {
                return api.Api.PublishPlaylists(args);
            }
        }
    }
}
