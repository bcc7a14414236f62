/*
 * Registers the code-page encoding provider when the module loads, so legacy code pages are
 * available to all code in it.
 */
using System.Runtime.CompilerServices;

namespace Privelix.FrameworkCompatibility
{
    internal static class LegacyEncodings
    {
        [ModuleInitializer]
        internal static void Initialize()
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }
    }
}
