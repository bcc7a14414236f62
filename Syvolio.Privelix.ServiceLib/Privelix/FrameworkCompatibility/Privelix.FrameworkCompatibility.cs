/*
 * Registers the code-page encoding provider at module load, letting Encoding resolve legacy code
 * pages from then on.
 */
using System.Runtime.CompilerServices;
using System.Text;

namespace Privelix.FrameworkCompatibility;

internal static class LegacyEncodings
{
    [ModuleInitializer]
    internal static void Initialize()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }
}
