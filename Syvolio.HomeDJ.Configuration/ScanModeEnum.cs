/*
 * Scan modes; Thorough is the only one declared.
 */
namespace Syvolio.HomeDJ.Configuration
{
    public enum ScanModeEnum
    {
        Thorough
    }
}
