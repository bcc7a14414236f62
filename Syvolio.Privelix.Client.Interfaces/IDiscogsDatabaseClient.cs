/*
 * Declares a cover-art search by artist, album, track and release year, returning its result as a
 * string.
 */
namespace Syvolio.Privelix.Client.Interfaces
{
    public interface IDiscogsDatabaseClient
    {
        string SearchCoverArt(string artistName, string albumName, string track, int releaseYear);
    }
}
