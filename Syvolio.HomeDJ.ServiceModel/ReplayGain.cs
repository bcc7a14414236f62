using System;
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel
{
    /// <summary>
    /// Represents all the relevant replay gain data
    /// about a file, in terms of track normalization. 
    /// </summary>
    [Serializable]
    [DataContract]
    public class ReplayGain
    {
        [DataMember(Name = "f")]
        public string FilePath;
        [DataMember(Name = "v")]
        public float HistorgramValue;
        [DataMember(Name = "m")]
        public float MaxVolume;
        [DataMember(Name = "g")]
        public float Gain;
        [DataMember(Name = "c")]
        public bool IsComplete;

        private bool _isChecked;
        public bool FromTags;

        public bool IsChecked()
        {
            return _isChecked;
        }

        public void IsChecked(bool value)
        {
            _isChecked = value;
        }

    }

    /// <summary>
    /// replay gain for player
    /// </summary>
    public class ReplayGain2
    {
        /// <summary>
        /// Gain for album
        /// </summary>
        public int AlbumGain;

        /// <summary>
        /// gain for track
        /// </summary>
        public int TrackGain;

        public bool IsComplete;

    }
}
