/*
 * Plain row model for stream info: file and local paths, Start and Duration as strings, track and
 * disk numbers, ids, bitrate and a nullable MaxVolume.
 */
using System;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    public class GetStreamInfoRow
    {
        public String FilePath { get; set; }
        public String LocalPath { get; set; }
        public String Start { get; set; }
        public String Duration { get; set; }
        public int TrackNum { get; set; }
        public int DiskNum { get; set; }
        public long AlbumHash { get; set; }
        public long TrackId { get; set; }
        public int Seconds { get; set; }
        public int Bitrate { get; set; }
        public float? MaxVolume { get; set; }
    }
}
