/*
 * Decodes an integer quality code into a codec, a bitrate algorithm and a reduced
 * CalculatedQuality, then maps these to a MIME type and a bitrate. Codes -1 to -6 pick a fixed
 * codec with the Original algorithm. Other codes use the hundreds digit to choose VBR (below 200)
 * or CBR (2xx), and a remainder of 10 or more means OGG. ToBitrate and MimeType read only the
 * values the constructor decoded; Quality keeps the raw input.
 */
using System;

namespace Syvolio.HomeDJ.ServiceModel.Utils
{
    public class QualityParser
    {
        public BitrateAlgorithmEnum Algorithm
        {
            get;
            set;
        }

        public CodecEnum Codec
        {
            get;
            set;
        }

        public int CalculatedQuality
        {
            get;
            set;
        }

        public int Quality
        {
            get;
            set;
        }

        /// <summary>
        /// The MP3 and OGG tables hold the same kbps values; ToBitrate chooses between them by
        /// Codec for indices 0 to 4.
        /// </summary>
        public const int MP3_BITRATE_0 = 320;
        public const int MP3_BITRATE_1 = 256;
        public const int MP3_BITRATE_2 = 160;
        public const int MP3_BITRATE_3 = 128;
        public const int MP3_BITRATE_4 = 96;
        public const int OGG_BITRATE_0 = 320;
        public const int OGG_BITRATE_1 = 256;
        public const int OGG_BITRATE_2 = 160;
        public const int OGG_BITRATE_3 = 128;
        public const int OGG_BITRATE_4 = 96;

        /// <summary>
        /// Example 213: it is in the 2xx range, so CBR applies and 13 remains; 13 is at least 10,
        /// so the codec is OGG and 3 remains. Example 105: VBR, 5 remains, and since 5 is below 10
        /// the codec is MP3.
        /// </summary>
        public QualityParser(int quality)
        {
            Quality = quality;
            CalculatedQuality = quality;
            Algorithm = BitrateAlgorithmEnum.VBR;

            switch (this.CalculatedQuality)
            {
                case -1:
                    Codec = CodecEnum.MP3;
                    Algorithm = BitrateAlgorithmEnum.Original;
                    break;
                case -2:
                    Codec = CodecEnum.OGG;
                    Algorithm = BitrateAlgorithmEnum.Original;
                    break;
                case -3:
                    Codec = CodecEnum.FLAC;
                    Algorithm = BitrateAlgorithmEnum.Original;
                    break;
                // Three codes share FLAC24, so after construction -4, -5 and -6 differ only in the
                // raw Quality.
                case -4:
                case -5:
                case -6:
                    Codec = CodecEnum.FLAC24;
                    Algorithm = BitrateAlgorithmEnum.Original;
                    break;
                default:
                    // Codes outside 100–299 keep the VBR default and are not reduced. For example,
                    // 350 stays 350, then becomes OGG with 340.
                    if (CalculatedQuality >= 100 && this.CalculatedQuality < 200)
                    {
                        Algorithm = BitrateAlgorithmEnum.VBR;
                        CalculatedQuality -= 100;
                    }
                    else
                        if (CalculatedQuality >= 200 && this.CalculatedQuality < 300)
                        {
                            Algorithm = BitrateAlgorithmEnum.CBR;
                            CalculatedQuality -= 200;
                        }
                    // Ten is subtracted only once, so 25 becomes OGG with 15, and 7 stays MP3 with
                    // 7.
                    if (this.CalculatedQuality >= 10)
                    {
                        this.Codec = CodecEnum.OGG;
                        this.CalculatedQuality -= 10;
                    }
                    else
                    {
                        Codec = CodecEnum.MP3;
                    }
                    break;
            }
        }

        public string MimeType
        {
            get
            {
                // FLAC and FLAC24 share "audio/flac"; any other codec value throws.
                switch(Codec)
                {
                    case CodecEnum.OGG:
                        return "audio/ogg";
                    case CodecEnum.MP3:
                        return "audio/mpeg";
                    case CodecEnum.FLAC:
                    case CodecEnum.FLAC24:
                        return "audio/flac";
                    default:
                        throw new NotImplementedException(string.Format("Codec mime type not implemented for {0}", this.Codec));
                 }
            }
        }
        /// <summary>
        /// For example, code 213 prints "OGG - CBR - 3 - 213".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} - {1} - {2} - {3}", Codec, Algorithm, CalculatedQuality, Quality);
        }

        /// <summary>
        /// Any CalculatedQuality not listed keeps 192. For example, 5 (from 105) or 15 (from 25)
        /// both yield 192, as do out-of-range codes.
        /// </summary>
        public Int32 ToBitrate()
        {
            var bitrate = 192;

            switch (this.CalculatedQuality)
            {
                // The Original codes map to 320, 1000, 2000 and 8000 for MP3, OGG, FLAC and FLAC24
                // respectively.
                case -1:
                    bitrate = 320;
                    break;
                case -2:
                    bitrate = 1000;
                    break;
                case -3:
                    bitrate = 2000;
                    break;
                case -4:
                case -5:
                case -6:
                    bitrate = 8000;
                    break;
                case 0:
                    bitrate = this.Codec == CodecEnum.OGG ? OGG_BITRATE_0 : MP3_BITRATE_0;
                    break;
                case 1:
                    bitrate = this.Codec == CodecEnum.OGG ? OGG_BITRATE_1 : MP3_BITRATE_1;
                    break;
                case 2:
                    bitrate = this.Codec == CodecEnum.OGG ? OGG_BITRATE_2 : MP3_BITRATE_2;
                    break;
                case 3:
                    bitrate = this.Codec == CodecEnum.OGG ? OGG_BITRATE_3 : MP3_BITRATE_3;
                    break;
                case 4:
                    bitrate = this.Codec == CodecEnum.OGG ? OGG_BITRATE_4 : MP3_BITRATE_4;
                    break;
            }
            return bitrate;
        }
    }
}
