/*
 * Generic contract holding an OrderBy value and a list of items.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace  Syvolio.HomeDJ.ServiceModel.Mobile
{
    [DataContract]
    public class TheWallItemModel <T>
    {
        /// <summary>
        /// The list exists only for objects built with new, because DataContractSerializer skips
        /// constructors.
        /// </summary>
        public TheWallItemModel()
        {
            Items = new List<T>();
        }
        [DataMember]
        public OrderByEnum OrderBy { get; set; }
        [DataMember]
        public List<T> Items { get; set; }


    }
}
