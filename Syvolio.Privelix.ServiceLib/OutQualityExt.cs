/*
 * Translates between transcoding quality levels, bitrates and source files. ToOggBitrate and
 * ToMp3Bitrate give the kbps for each OutQuality level, with 320 for any level not listed.
 * ToOutQuality ranks the source file on a scale where lower numbers mean better quality. When the
 * client asks for more than the source holds, it lowers the requested rank to the source's rank,
 * then maps the result to an OutQuality.
 */
using System;
using Enterprise.Diagnostics;
using Syvolio.HomeDJ.Client.Shared.Transcoding;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Utils;

namespace Syvolio.Privelix.ServiceLib
{
	public static class OutQualityExt
	{
		public static int ToOggBitrate(this Transcoder.OutQuality instance)
		{
			if (instance == Transcoder.OutQuality.ExtremeHD)
				return 1000;
			if (instance == Transcoder.OutQuality.ExtremeHiRes)
				return 1000;
			if (instance == Transcoder.OutQuality.Extreme24)
				return 1000;
			if (instance == Transcoder.OutQuality.Extreme)
				return 1000;
			if (instance == Transcoder.OutQuality.Highest)
				return 320;
			if (instance == Transcoder.OutQuality.High)
				return 256;
			if (instance == Transcoder.OutQuality.Good)
				return 160;
			if (instance == Transcoder.OutQuality.Fair)
				return 128;
			if (instance == Transcoder.OutQuality.FM)
				return 96;
			if (instance == Transcoder.OutQuality.Lowest)
				return 96;

            return 320;
		}

		public static int ToMp3Bitrate(this Transcoder.OutQuality instance)
		{
			// MP3 tops out at 320 for every level from Highest up, and Lowest drops to 64 where
			// OGG stays at 96.
			if (instance == Transcoder.OutQuality.ExtremeHD)
				return 320;
			if (instance == Transcoder.OutQuality.ExtremeHiRes)
				return 320;
			if (instance == Transcoder.OutQuality.Extreme24)
				return 320;
			if (instance == Transcoder.OutQuality.Extreme)
				return 320;
			if (instance == Transcoder.OutQuality.Highest)
				return 320;
			if (instance == Transcoder.OutQuality.High)
				return 256;
			if (instance == Transcoder.OutQuality.Good)
				return 160;
			if (instance == Transcoder.OutQuality.Fair)
				return 128;
			if (instance == Transcoder.OutQuality.FM)
				return 96;
			if (instance == Transcoder.OutQuality.Lowest)
				return 64;

            return 320;
		}

		public static Transcoder.OutQuality ToOutQuality(this QualityParser instance, int sourceBitrate)
		{
			// Codecs other than FLAC, APE, OGG and MP3 keep 0, which never exceeds a non-negative
			// target, so their quality is never reduced.
			int sourceQuality = 0;

			if (instance.Codec == CodecEnum.FLAC)
			{
				// Lossless sources get negative ranks, which never exceed a non-negative target,
				// so they never cause a reduction.
				sourceQuality = -3;
			}
			else if (instance.Codec == CodecEnum.APE)
			{
				sourceQuality = -4;
			}
			else if (instance.Codec == CodecEnum.OGG)
			{
				// The target bitrate is only logged; the source rank comes from sourceBitrate
				// alone.
				int oggTargetBitrate = instance.ToBitrate();

				Logging.LogWarn(string.Format("OGG Target Bitrate: {0}. Source bitrate: {1}", oggTargetBitrate, sourceBitrate));

				// For example, a 150 kbps OGG source falls in the 129 to 160 band and gets rank 2.
				if (sourceBitrate >= 500)
				{
					sourceQuality = -2;
				}
				else if (sourceBitrate < 500 && sourceBitrate > 320)
				{
					sourceQuality = 0;
				}
				else if (sourceBitrate <= 320 && sourceBitrate > 256)
				{
					sourceQuality = 0;
				}
				else if (sourceBitrate <= 256 && sourceBitrate > 160)
				{
					sourceQuality = 1;
				}
				else if (sourceBitrate <= 160 && sourceBitrate > 128)
				{
					sourceQuality = 2;
				}
				else if (sourceBitrate <= 128 && sourceBitrate > 96)
				{
					sourceQuality = 3;
				}
				else if (sourceBitrate <= 96)
				{
					sourceQuality = 4;
				}
			}
			else if (instance.Codec == CodecEnum.MP3)
			{
				int mp3TargetBitrate = instance.ToBitrate();

				Logging.LogWarn(string.Format("MP3 Target Bitrate: {0}. Source bitrate: {1}", mp3TargetBitrate, sourceBitrate));

				if (sourceBitrate >= 320)
				{
					sourceQuality = -1;
				}
				else if (sourceBitrate < 320 && sourceBitrate > 320)
				{
					sourceQuality = -1;
				}
				else if (sourceBitrate <= 320 && sourceBitrate > 320)
				{
					sourceQuality = 0;
				}
				else if (sourceBitrate <= 256 && sourceBitrate > 160)
				{
					sourceQuality = 1;
				}
				else if (sourceBitrate <= 160 && sourceBitrate > 128)
				{
					sourceQuality = 2;
				}
				else if (sourceBitrate <= 128 && sourceBitrate > 96)
				{
					sourceQuality = 3;
				}
				else if (sourceBitrate <= 96)
				{
					sourceQuality = 4;
				}
			}

			//-4: lossless
			//-3: lossless
            //-2: bitrates >= 500
			//-1: bitrates >= 320
			// 0: bitrates <= 320
			// 1: bitrates <= 256
			// 2: bitrates <= 160
			// 3: bitrates <= 128
			// 4: bitrates <= 96

			int targetQuality = instance.CalculatedQuality;

			Logging.LogWarn(string.Format("Target quality: {0}. Source quality: {1}", targetQuality, sourceQuality));

			// Reduce the quality as needed if the client requests a higher quality than is available in the source file

            // Only reduce quality if the source bitrate is actually available
			if (targetQuality >= 0 && sourceBitrate > 0 && sourceQuality > targetQuality)
			{
				targetQuality = sourceQuality;

				Logging.LogWarn(string.Format("REDUCED QUALITY TO: {0}", targetQuality));
			}

			// Translate codec quality requested by the client to the codec quality equivalent
			switch (targetQuality)
			{
				// Ranks -6 to -1 map to the extreme levels, and -3 to -1 all give Extreme.
				case -6:
					return Transcoder.OutQuality.ExtremeHD;
				case -5:
					return Transcoder.OutQuality.ExtremeHiRes;
				case -4:
					return Transcoder.OutQuality.Extreme24;
				case -3:
					return Transcoder.OutQuality.Extreme;
				case -2:
					return Transcoder.OutQuality.Extreme;
				case -1:
					return Transcoder.OutQuality.Extreme;
				case 0:              
					return Transcoder.OutQuality.Highest;
				case 1:                
					return Transcoder.OutQuality.High;
				case 2:
					return Transcoder.OutQuality.Good;
				case 3:
					return Transcoder.OutQuality.Fair;
				case 4:
					return Transcoder.OutQuality.FM;
				// Ranks outside -6 to 4 throw, and the message shows the client's original value,
				// not a reduced one.
				default:
					throw new ArgumentException(string.Format("Quality value {0} is not understood.",
						instance.CalculatedQuality));
			}
		}
	}
}
