/*
 * Registers the code-page encoding provider once, when the module loads, before any other code
 * runs.
 */
namespace Privelix.FrameworkCompatibility
{
    internal static class LegacyEncodings
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Initialize()
            => System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
    }
}
