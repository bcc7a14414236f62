/*
 * Declares the Status enumeration of the security model namespace.
 */
namespace Syvolio.HomeDJ.ServiceModel.Security
{
    public enum Status
    {
    }
}
