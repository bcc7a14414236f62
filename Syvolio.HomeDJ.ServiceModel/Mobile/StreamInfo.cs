/*
 * Plain model combining a ReplayGain value, a Url, a Request string and the song, artist and album
 * names.
 */
namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    public class StreamInfo
    {
        public ReplayGain ReplayGain { get; set; }

        public string Url { get; set; }

        public string Request { get; set; }

        public string SongTitle { get; set; }

        public string ArtistName { get; set; }

        public string AlbumName { get; set; }
    }
}
