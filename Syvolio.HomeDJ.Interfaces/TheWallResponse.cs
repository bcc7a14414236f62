using System.Runtime.Serialization;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Mobile;

namespace Syvolio.HomeDJ.Interfaces
{
    // Reply of IAlbumService.GetTheWall: the album wall, like AlbumResponse a WebResponse of Mobile items.
    [DataContract]
    public class TheWallResponse : WebResponse<TheWallItemModel<Album>>
    {
    }
}
