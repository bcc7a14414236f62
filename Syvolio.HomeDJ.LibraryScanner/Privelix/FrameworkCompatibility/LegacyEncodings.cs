using System.Text;
namespace Privelix.FrameworkCompatibility;
// Registers code page encodings before consumers run; duplicate startup registration is harmless.
internal static class LegacyEncodings {
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Initialize() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
}
