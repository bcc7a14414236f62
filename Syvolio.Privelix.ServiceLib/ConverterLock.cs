using Enterprise;
using Enterprise.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;

namespace Syvolio.Privelix.ServiceLib
{
    /// <summary>
    /// This class creates a lock on any thread that is execute ffmpeg to convert a track. The issue this solves is
    /// we don't want to force a cancel of a conversion of a track on a different process thread. This handles the safety of
    /// the thread that converting the track to clean up. This is also there is a desire to kill the process so the conversion can stop
    /// and not be finished. Keep in mind, that is a cached file. The main point of this is to solve not only a cleanup issue but allow
    /// a kill to be issues while the converter is running.
    /// </summary>
    public class ConverterLock : IDisposable
    {
        private static String ClassName = "ConverterLock";
        public class ConverterLockKey
        {
            public ConverterLockKey(string sourceFilePath, string tempFileName,  string startTime, string duration)
            {
                this.Value = sourceFilePath + "|" + startTime + "|" + duration;
                this.TempFile = tempFileName;
                this.SourceFilePath = sourceFilePath;
                this.StartTime = startTime;
                this.Duration = duration;
            }
            public String Value { get; private set; }
            public string TempFile { get;  set; }
            public String SourceFilePath { get; private set; }
            public String StartTime { get; private set; }
            public string Duration { get; private set; }

        }
        /// <summary>
        /// All conversions that are occuring at nay time
        /// </summary>
        static List<ConversionItem> _converters = new List<ConversionItem>();

        /// <summary>
        /// Create the lock for any conversion requests
        /// </summary>
        /// <param name="trackId"></param>
        /// <param name="key"></param>
        public ConverterLock(long trackId, ConverterLockKey key)
        {
            _trackId = trackId;
            _key = key;
            Add(trackId, key);
        }

        public static void ClearKilledFlag(long trackId)
        {
            Enterprise.FileUtils.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    "TEMP", trackId.ToString() + ".stop"));
        }

        public static bool IsKilled(long trackId)
        {
            return File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    "TEMP", trackId.ToString() + ".stop"));
        }
       

        #region IDisposable Members

        public void Dispose()
        {
            Logging.LogInfo(ClassName, "Dispose", String.Format("Disposing Lock ID {0} conversion.", _key.Value));
            Delete(_key);
        }

        #endregion
       
        long _trackId;
        ConverterLockKey _key;

        static void Add(long trackId, ConverterLockKey key)
        {
            lock (_converters)
            {
                Logging.LogInfo(ClassName, "Add", String.Format("Adding Lock ID {0} conversion.", trackId));
                _converters.Add(new ConversionItem() { TrackId = trackId, Key = key });
            }
        }
        /// <summary>
        /// When this occurs, the process will match a lock that was created to this process (BackgroundProcess [Conveter])
        /// This will be used to enable a the apps ability to kill the process. 
        /// </summary>
        /// <param name="p"></param>
        public static void SetConverterProcess(ConverterLockKey key, BackgroundProcess p)
        {
            lock (_converters)
            {
                var item = _converters.Where(m => m.Key.Value == key.Value).FirstOrDefault();
                if (item == null)
                {
                    throw new System.IO.FileNotFoundException(String.Format("ID {0} not found in conversion queue.", key.Value));
                }
                Logging.LogInfo(ClassName, "SetConverterProcess", String.Format("Setting Process for Lock ID {0} conversion.", key.Value));
                item.Converter = p;
            }
        }
        /// <summary>
        /// Attempt to kill a file cconversion if it is occuring
        /// </summary>
        /// <param name="trackId">Track to be located on</param>
        public static void Kill(long trackId)
        {
            try
            {

                var stopFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    "TEMP", trackId.ToString() + ".stop");
                try
                {
                    File.WriteAllText(stopFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                }
                catch { }




                ConversionItem item = null;
                lock (_converters)
                {
                    Logging.LogInfo(ClassName, "Kill", String.Format("TRYING TO KILL ID:[{0}]", trackId));
                    // We are finding the first item in the converters list that has a valid converter and track matching what we are
                    // killing
                    item = _converters
                        .Where(m => m.TrackId == trackId && m.Converter != null)
                        .FirstOrDefault();

                }
                if (item != null)
                {
                    // If we are EXPLICITLY killing the TRACK, then remove any ctl files
                    var ctlFile = item.Key.TempFile + ".ctl";

                    Logging.LogInfo(ClassName, "Kill", "StopConversion is trying to delete ctl file: " + ctlFile);
                    
                    try
                    {
                        // First we try and kill the converter, as this will throw an exception
                        // if an issue occurs and we can never delete the item. 
                        if (item.Converter != null)
                        {
                            item.Converter.Kill();
                        }

                        item.Converter = null;
                        // if we successfully killed the process, then delete the ctl file
                        Enterprise.FileUtils.Delete(ctlFile);
                    }
                    catch (Exception iex)
                    {
                        Logging.LogWarn(String.Format("Unable to stop conversion of  '{0}'. Reason: {1}", item.TrackId, iex.Message));
                        // If we had an error, delete the file and continue
                        Enterprise.FileUtils.Delete(ctlFile);
                    }
                    finally
                    {
                        Delete(item.Key);
                    }
                }
                else
                {
                    Logging.LogInfo(ClassName, "Kill", String.Format("Nothing to kill for [{0}]",trackId));
                    lock (_converters)
                    foreach (var m in _converters)
                    {

                        Console.WriteLine(String.Format("------->[{0}] {1}", m.TrackId, m.Converter != null));
                    }
                }
            }
            catch (Exception x)
            {
                Logging.LogError(String.Format("Failed to kill conversion for '{0}' track due to an error: '{1}'", trackId, x.Message));
            }
        }

        /// <summary>
        /// Delete the lock after completion
        /// </summary>
        /// <param name="key"></param>
        public static void Delete(ConverterLockKey key)
        {
            // Don't remove a lock until it is OK
            lock(_converters)
            {
                for(int i=0;i<_converters.Count;i++)
                {
                    if (_converters[i].Key.Value == key.Value)
                    {
                        bool hasExited = false;
                        if (_converters[i].Converter != null)
                        {
                            hasExited = _converters[i].Converter.HasExited;
                        }
                        if (_converters[i].Converter != null && !hasExited)
                        {
                            throw new InvalidOperationException(String.Format("Converter for {0} is still running.", key.Value));
                        }
                        if (_converters[i].Converter != null)
                        {
                            _converters[i].Converter.Dispose("Lock Delete");
                        }
                        Logging.LogInfo(ClassName,"Delete", String.Format("Deleting Lock for ID {0} conversion.", key.Value));
                        _converters.RemoveAt(i);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if there is a conversion progressing that is valid
        /// </summary>
        /// <param name="trackId"></param>
        /// <returns></returns>
        public static bool IsRunning(long trackId)
        {
            lock (_converters)
            {

                ConversionItem item = _converters
                    .Where(m => m.TrackId == trackId && m.Converter != null)
                    .FirstOrDefault();

                return item != null;
            }

        }
        /// <summary>
        /// Local Item repesentation
        /// </summary>
        class ConversionItem
        {
            public long TrackId { get; set; }
            public ConverterLockKey Key { get; set; }
            public BackgroundProcess Converter { get; set; }
        }
    }
}
