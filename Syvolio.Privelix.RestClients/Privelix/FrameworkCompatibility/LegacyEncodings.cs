using System.Text;

namespace Privelix.FrameworkCompatibility;

/// <summary>
/// Registers the code-page encoding provider once when the assembly is loaded.
/// </summary>
internal static class LegacyEncodings
{
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Initialize()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }
}
