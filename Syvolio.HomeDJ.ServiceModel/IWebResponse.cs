/*
 * An interface that declares no members, so implementing it requires nothing.
 */
namespace Syvolio.HomeDJ.ServiceModel
{
    public interface IWebResponse
    {
    }
}
