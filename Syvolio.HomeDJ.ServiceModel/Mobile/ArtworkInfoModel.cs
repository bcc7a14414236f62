/*
 * Plain model, not a data contract, pairing a Guid Id and an ArtworkInfoTypes value with a width
 * and a height.
 */
using System;

namespace  Syvolio.HomeDJ.ServiceModel.Mobile
{
    public class ArtworkInfoModel
    {
        public Guid Id { get; set; }
        public ArtworkInfoTypes Type { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
