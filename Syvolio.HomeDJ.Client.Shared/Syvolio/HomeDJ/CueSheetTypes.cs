namespace Syvolio.HomeDJ
{
    /// <summary>
    /// Track data types.
    /// </summary>
    public enum DataType
    {
        AUDIO = 0,
        CDG = 1,
        MODE1_2048 = 2,
        MODE1_2352 = 3,
        MODE2_2336 = 4,
        MODE2_2352 = 5,
        CDI_2336 = 6,
        CDI_2352 = 7,
    }

    /// <summary>
    /// File types.
    /// </summary>
    public enum FileType
    {
        BINARY = 0,
        MOTOROLA = 1,
        AIFF = 2,
        WAVE = 3,
        MP3 = 4,
    }

    /// <summary>
    /// Track flags.
    /// </summary>
    public enum Flags
    {
        DCP = 0,
        CH4 = 1,
        PRE = 2,
        SCMS = 3,
        DATA = 4,
        NONE = 5,
    }
}
