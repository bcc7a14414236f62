/*
 * ScanTrack extends Track with disk numbers, two fingerprint strings and a Rank bit field.
 * UpdateRank sets bits 6 and 7 of Rank from which fingerprint data is present. Save writes the
 * track as JSON next to its tag file and raises the static Changed flag shared by all instances.
 * UploadData wraps an array of tracks with a full-or-partial flag.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Enterprise.Diagnostics;
using Enterprise;
using Syvolio.HomeDJ.ServiceModel.Utils;

namespace Syvolio.HomeDJ.ServiceModel.Scan
{
    [DataContract]
    public class ScanTrack : Track
     {
        /// <summary>
        /// Static and shared by all ScanTrack instances; Save sets it true.
        /// </summary>
        public static bool Changed { get; set; }
        public static String FILE_PATH = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"alltracks.json");
        static String[] AUDIOBOOK_EXT = [ ".m4b", ".aa", ".aax"];
        static String[] AUDIOBOOK_GENRE = ["book", "audiobook"];

        public ScanTrack()
        {

        }

        [DataMember]
        public int DiskNumber { get; set; }

        [DataMember]
        public int DiskCount { get; set; }

        [DataMember]
        public string MusicIpPrint { get; set; }

        [DataMember]
        public string HomeDJPrint { get; set; }

        [DataMember]
        public int Rank { get; set; }

        /// <summary>
        /// Clears only bits 6 and 7 (mask 192) and keeps the rest. For example, Rank 5 with a
        /// HomeDJPrint starting "mcafp1:" becomes 197. Non-empty Data alone gives 5|64=69, and
        /// MusicIpPrint alone gives 5|128=133.
        /// </summary>
        public void UpdateRank()
        {
            //Clear Rank
            Rank &= ~192;

            //HomeDJ Fingerprint
            if (!string.IsNullOrEmpty(HomeDJPrint) && HomeDJPrint.StartsWith("mcafp1:",StringComparison.Ordinal))
            {
                Rank |= 192;
            }

            if (!string.IsNullOrEmpty(Data))
            {
                Rank |= 64;
            }

            if (!string.IsNullOrEmpty(MusicIpPrint))
            {
                Rank |= 128;
            }
        }

        public void Save(string tagFilePath)
        {
            // "x_toprocess.mp3" and "x_final.mp3" both become "x.json". A path with neither text
            // is used unchanged as the JSON target.
            var jsonPath = tagFilePath.Replace("_toprocess.mp3", ".json").Replace("_final.mp3", ".json");

            this.FilePath = tagFilePath;
            // Cleared before serializing so its value is not written into the JSON; the instance
            // keeps the null afterwards.
            this.Conductor = null;
            Logging.LogInfo("Saving JSON file: " + jsonPath);
            JsonSerializer.SerializeToFile(jsonPath, this);
            Changed = true;
        }

        public bool IsAudioBook
        {
            get
            {
                // The extension is lower-cased first, so ".M4B" matches. SourceFilePath must not
                // be null, because GetExtension then yields null and ToLower throws.
                if (AUDIOBOOK_EXT.Contains(System.IO.Path.GetExtension(this.SourceFilePath).ToLower()))
                {
                    return true;
                }
                if (!string.IsNullOrEmpty(this.Genre))
                {
                    // The whole genre must equal "book" or "audiobook" after lower-casing.
                    // "AudioBook" matches, while "Audio Book" does not.
                    if (AUDIOBOOK_GENRE.Contains(this.Genre.ToLower()))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
    [DataContract]
    public class UploadData
    {
        [DataMember]
        public bool IsFull
        {
            get;
            set;
        }

        [DataMember]
        public ScanTrack[] Tracks
        {
            get;
            set;
        }
    }
}
