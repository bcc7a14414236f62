using System.Drawing;

namespace Syvolio.Privelix.ServiceLib
{
    public static class ImageExt
    {
        /// <summary>A copy of the image scaled to the given size.</summary>
        public static Image Resize(this Image instance, int width, int height)
        {
            return new Bitmap(instance, width, height);
        }
    }
}
