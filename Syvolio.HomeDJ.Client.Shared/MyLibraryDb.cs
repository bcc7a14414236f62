/*
 * Holds two lists of Track, the library Items and the Deleted ones, which only the class itself
 * can assign; it has a private constructor and a static lock object.
 */
using System.Collections.Generic;
using Enterprise;
using Enterprise.Diagnostics;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.MIP;

namespace Syvolio.HomeDJ.Client.Shared
{
    public class MyLibraryDb
    {
        public List<Track> Items { get; private set; }
        public List<Track> Deleted { get; private set; }

        private MyLibraryDb()
        {
        }

        private static object _lock = new object();
    }
}
