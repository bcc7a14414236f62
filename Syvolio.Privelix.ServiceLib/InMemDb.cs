using System;
using Enterprise;
using Syvolio;
using System.Xml.Serialization;
using Enterprise.Configuration;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Enterprise.ServiceModel;

namespace Syvolio.Privelix.ServiceLib
{
    class InMemDb
    {
        static object _lock = new object();
        static object _scanProgressLock = new object();

        static Syvolio.HomeDJ.ServiceModel.TrackInMemDb2 _db;
        public static Syvolio.HomeDJ.ServiceModel.TrackInMemDb2 Current
        {
            get
            {
                lock (_lock)
                {
                    if (_db == null)
                    {
                        _db = new Syvolio.HomeDJ.ServiceModel.TrackInMemDb2();
                    }
                }
                return _db;
            }
        }
        public static void WriteScanProgress(int total, int current)
        {
            try
            {
                lock (_scanProgressLock)
                {
                    if (total >= 0 && total == current)
                    {
                        // We were trying to use the held file handle this way to make it more efficient, but
                        // in the Preview mode (manager) we are not sure what user is doing.
                        global::Privelix.LocalStorage.ScannerStore.SetSetting("preview_progress", "");

                    }
                    else
                    {
                        // We were trying to use the held file handle this way to make it more efficient, but
                        // in the Preview mode (manager) we are not sure what user is doing.
                        global::Privelix.LocalStorage.ScannerStore.SetSetting("preview_progress", $"{total} {current}");
                    }
                }
            }
            catch
            {
            }
        }
        private static string Norm(string str)
        {
            if (str == null)
            {
                return string.Empty;
            }
            return str.Trim().ToUpper();

        }
    }
}
