using System;
using System.IO;
using Syvolio.HomeDJ.ServiceModel;
using Enterprise;
using System.Runtime.CompilerServices;
using Syvolio.HomeDJ.ServiceModel.List_Back;


namespace Syvolio.Privelix.ServiceLib
{
    //
    // <summary>
    // A simple statics class (no need to instantiate) that encapsulates track related trace calls to test the lifetime of tracks.
    // </summary>
    internal class VSC
    {

        private static TrackInMemDb2 m_oLifetime;

        private static Object m_oLifetimeLock = Lang.GetLockObject();
        private static Object m_oMemoryLock = Lang.GetLockObject();
        private static string m_sMemorySegmentFile = Environs.FileSystem.Path.Combine(Environs.FileSystem.UserState, "memorysegment.txt");

        //
        // <summary>Returns the lifetime object of the tracks.</summary>
        // <returns>The lifetime object.</returns>
        //
        public static TrackInMemDb2 LifetimeTrace
        {
            get
            {
                lock (m_oLifetimeLock)
                {
                    if (m_oLifetime == null)
                        m_oLifetime = TrackInMemDb2.Create();
                }

                return m_oLifetime;
            }
        }
        //
        // <summary>
        // Logs the expiration of the MemoryStream.
        // Correlates the expected size (called from MemoryStream) vs observed real size
        // </summary>
        // <param name="id">track id</param>
        // <param name="observedSize">number of bytes for the track id</param>
        //
        public static void MemoryStreamExpired(int id, int observedSize)
        {
            try
            {
                lock (m_oMemoryLock)
                {
                    if (id >= 0 && id == observedSize)
                    {
                        File.Delete(m_sMemorySegmentFile);
                    }
                    else
                        File.WriteAllText(m_sMemorySegmentFile, "MemorySegment expired with incorrect size for id=" + id + ",observedSize=" + observedSize);
                }
            }
            catch
            { }

        }
    }
}
