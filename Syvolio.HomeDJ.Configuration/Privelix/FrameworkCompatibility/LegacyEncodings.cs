using System.Runtime.CompilerServices;
using System.Text;

namespace Privelix.FrameworkCompatibility
{
    /// <summary>
    /// Enables legacy code pages. The provider is registered once when the
    /// module loads.
    /// </summary>
    internal static class LegacyEncodings
    {
        [ModuleInitializer]
        internal static void Initialize()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
    }
}
