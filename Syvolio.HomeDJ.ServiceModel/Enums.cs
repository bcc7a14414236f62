/*
 * Named choices of audio codec and bitrate mode. Declaration order sets the numbers, so MP3 and
 * ABR are 0.
 */
namespace Syvolio.HomeDJ.ServiceModel
{
    public enum CodecEnum
    {
        MP3,
        OGG,
        FLAC,
        FLAC24,
        APE
    }

    public enum BitrateAlgorithmEnum
    {
        ABR,
        VBR,
        CBR,
        Original
    }

    public enum UserTokenErrorCode
    {
    }

    public enum CloudStreamRequestProvider
    {
    }
}
