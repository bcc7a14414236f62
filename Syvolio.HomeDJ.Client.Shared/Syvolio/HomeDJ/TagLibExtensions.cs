using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using TagLib;
using TagLib.Id3v2;

namespace Syvolio.HomeDJ
{
    /// <summary>TagLib members the project uses that TagLibSharp 2.3.0 does not have.</summary>
    public static class TagLibExtensions
    {
        extension(TagLib.File)
        {
            /// <summary>Opens a media file; a file on a network share is read with the share's stored credential.</summary>
            public static TagLib.File Create(string path, ReadStyle style, NetworkCredential credential)
            {
                return Enterprise.SourceFile.Read(path, credential, () => TagLib.File.Create(path, style));
            }
        }

        extension(TagLib.Tag tag)
        {
            /// <summary>Track replay gain in whole dB, or null when the file has none.</summary>
            public int? ReplayGainTrack => double.IsNaN(tag.ReplayGainTrackGain) ? null : (int)Math.Round(tag.ReplayGainTrackGain);

            /// <summary>Album replay gain in whole dB, or null when the file has none.</summary>
            public int? ReplayGainAlbum => double.IsNaN(tag.ReplayGainAlbumGain) ? null : (int)Math.Round(tag.ReplayGainAlbumGain);
        }

        extension(TagLib.Id3v2.Tag tag)
        {
            /// <summary>MusicIP analysis data (TXXX "MusicMagic Data").</summary>
            public string MusicIpData => UserText(tag, "MusicMagic Data");

            /// <summary>MusicIP fingerprint (TXXX "MusicMagic Fingerprint").</summary>
            public string MusicIpPrint => UserText(tag, "MusicMagic Fingerprint");

            /// <summary>Length in milliseconds (TLEN).</summary>
            public string Duration
            {
                set => tag.SetTextFrame("TLEN", value);
            }

            public string GetTitle() => tag.Title?.Trim();
            public string GetAlbumName() => tag.Album?.Trim();
            public string GetArtistName() => (tag.FirstPerformer ?? tag.FirstAlbumArtist)?.Trim();
            public string GetGenre() => tag.FirstGenre?.Trim();
        }

        extension(TagLib.Riff.ListTag tag)
        {
            /// <summary>Identifiers of the fields in the list.</summary>
            public IEnumerable<ByteVector> FieldIds => new TagLib.Riff.List(tag.Render()).Keys;
        }

        static string UserText(TagLib.Id3v2.Tag tag, string description)
        {
            return UserTextInformationFrame.Get(tag, description, false)?.Text.FirstOrDefault();
        }
    }
}
