/*
 * Request naming a shared track by id, with a client id and a string token.
 */
namespace Syvolio.HomeDJ.ServiceModel
{
    public class SharedSongLoadRequest
    {
        public string Token { get; set; }
        public long TrackId { get; set; }
        public int ClientId { get; set; }

    }
}
