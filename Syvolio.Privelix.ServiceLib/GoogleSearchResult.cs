/*
 * Describes the JSON shape of an image search response for deserialization. Property names match
 * the JSON keys, which is why they are lowercase.
 */
namespace Syvolio.Privelix.ServiceLib
{
	using System.Runtime.Serialization;


    [DataContract]
	public class GoogleSearchResult
	{
		[DataMember]
		public ResponseData responseData { get; set; }

        [DataMember]
        public string responseDetails { get; set; }

        /// <summary>
        /// GetImageUrls compares this with 200 and throws responseDetails as the message when they
        /// differ and details are present.
        /// </summary>
        [DataMember]
        public int responseStatus { get; set; }
	}

	[DataContract]
	public class ResponseData
	{
		[DataMember]
		public GimageSearch[] results { get; set; }
	}

	[DataContract]
	public class GimageSearch
	{
		[DataMember]
        public string GsearchResultClass { get; set; }

        /// <summary>
        /// Width and height feed the 300-pixel and square-image filter in GetImageUrls.
        /// </summary>
        [DataMember]
        public int width { get; set; }

        [DataMember]
        public int height { get; set; }

        [DataMember]
        public string imageId { get; set; }

        [DataMember]
        public int tbWidth { get; set; }

        [DataMember]
		public int tbHeight { get; set; }

        [DataMember]
        public string unescapedUrl { get; set; }

        /// <summary>
        /// This is the link GetImageUrls returns and GetArtwork downloads from.
        /// </summary>
        [DataMember]
        public string url { get; set; }

        [DataMember]
        public string visibleUrl { get; set; }

        [DataMember]
        public string title { get; set; }

        [DataMember]
        public string titleNoFormatting { get; set; }

        [DataMember]
        public string originalContextUrl { get; set; }

        [DataMember]
        public string content { get; set; }

        [DataMember]
        public string contentNoFormatting { get; set; }

        [DataMember]
        public string tbUrl { get; set; }
	}
}
