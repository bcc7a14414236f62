/*
 * Declares data-contract types for serialized service replies: mix results with a track id list or
 * error text, per-id search counts, and autocomplete entries. Each property is a DataMember,
 * serialized under its own property name.
 */
using System;
using Syvolio.HomeDJ.Interfaces;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Mobile;
using System.Security.Cryptography;
using System.IO.Compression;
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.Interfaces
{
    /// <summary>
    /// Carries either a list of track ids or an error message. Nothing here stops both from being
    /// set.
    /// </summary>
    [DataContract()]
    public class MixResponse
    {
        [DataMember()]
        public long[] TrackIdList { get; set; }
        [DataMember()]
        public string ErrorMessage { get; set; }
    }

    [DataContract()]
    public class SearchCountsItem
    {
        [DataMember()]
        public int ID { get; set; }
        [DataMember()]
        public int Count { get; set; }
    }

    [DataContract()]
    public class AutoCompleteItem
    {
        [DataMember()]
        public Int64 ID { get; set; }
        [DataMember()]
        public int Type { get; set; }
        [DataMember()]
        public string L1 { get; set; }
        [DataMember()]
        public string L2 { get; set; }
        [DataMember()]
        public string L3 { get; set; }

    }
}
