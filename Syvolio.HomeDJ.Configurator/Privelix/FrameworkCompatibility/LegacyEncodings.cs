/*
 * Registers code-page encodings at module load, making legacy code pages available to Encoding.
 */
using System.Text;
using System.Runtime.CompilerServices;

namespace Privelix.FrameworkCompatibility;

internal static class LegacyEncodings
{
    [ModuleInitializer]
    internal static void Initialize() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
}
