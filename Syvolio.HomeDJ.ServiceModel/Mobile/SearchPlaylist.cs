/*
 * Plain search result pairing a long playlist Id with a name.
 */
using System;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    public class SearchPlaylist
    {
        public long Id { get; set;}
        public String Name { get; set; }
    }
}
