/*
 * Plain result model: a detected flag, masked artist, album, title and genre strings, and a string
 * array named Profanity.
 */
using System;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    public class ProfanityResponse
    {
        public Boolean Detected { get; set; }

        public string MaskedArtistName { get; set; }

        public string MaskedAlbumName { get; set; }

        public string MaskedSongTitle { get; set; }

        public string MaskedGenre { get; set; }

        public string[] Profanity { get; set; }
    }
}
