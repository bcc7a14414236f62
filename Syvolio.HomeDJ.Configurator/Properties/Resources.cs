/*
 * Supplies the configurator's images as in-memory bitmaps of fixed pixel sizes, each built through
 * one helper.
 */
namespace Syvolio.HomeDJ.Configurator.Properties;

/// <summary>The configurator's images. The original artwork is not in the source: each is a blank placeholder of its size.</summary>
internal static class Resources
{
    /// <summary>
    /// Creates a new bitmap on every call, so each property read returns a separate Bitmap that the
    /// caller can dispose.
    /// </summary>
    private static Bitmap Blank(int width, int height) => new(width, height);

    internal static Bitmap box_download => Blank(32, 32);
    internal static Bitmap db_comit => Blank(32, 32);
    internal static Bitmap db_update => Blank(32, 32);
    internal static Bitmap warning__1_ => Blank(24, 24);
    internal static Bitmap ic_info_outline_grey600_36dp => Blank(36, 36);
    internal static Bitmap ic_folder_open_grey600_36dp => Blank(36, 36);
    internal static Bitmap ic_cloud_queue_grey600_36dp => Blank(36, 36);
    internal static Bitmap ic_person_outline_grey600_36dp => Blank(36, 36);
    internal static Bitmap ic_list_grey600_36dp => Blank(36, 36);
    internal static Bitmap ic_security_grey600_36dp => Blank(36, 36);
    internal static Bitmap ic_done_grey600_18dp => Blank(18, 18);
    /// <summary>
    /// Returns the same size as ic_done_grey600_18dp, but as a separate instance.
    /// </summary>
    internal static Bitmap ic_done_grey600_18dp1 => Blank(18, 18);
    internal static Bitmap check => Blank(16, 16);
    internal static Bitmap logo => Blank(128, 128);
    internal static Bitmap WinFirewallWarning => Blank(400, 300);
}
