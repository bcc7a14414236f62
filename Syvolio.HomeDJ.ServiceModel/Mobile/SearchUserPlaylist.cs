/*
 * Like SearchPlaylist, but the Id is a Guid rather than a long.
 */
using System;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    public class SearchUserPlaylist
    {
        public Guid Id { get; set;}
        public String Name { get; set; }
    }
}
