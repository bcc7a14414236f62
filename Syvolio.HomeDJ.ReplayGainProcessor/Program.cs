/*
 * Entry point of the ReplayGain worker, which returns at once while a scan is running. It sets up
 * logging, REST registration and the proxy, resets the progress and error settings, and deletes
 * leftover .rgerr files in Temp. With "file" arguments it analyses one input and writes the result
 * as JSON to the target path. Otherwise an optional numeric first argument sets the thread count
 * and Analyze runs reconciliation under a machine-wide mutex. Any exception is stored in the
 * replaygain_error setting and logged.
 */
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Enterprise.Diagnostics;
using Privelix.LocalStorage;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ReplayGainProcessor;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.Privelix.RestClients;
namespace Syvolio.HomeDJ.ReplayGainProcessor;

internal class Program
{
    static string zipFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rg.zip");
    static string replayGainFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "replaygain.json");
    static int _argThreads = 0;
    static void CopyStream(FileStream inputStream, Stream outputStream)
    {
        long bufferSize = inputStream.Length < 4096 ? inputStream.Length : 4096;
        byte[] buffer = new byte[bufferSize];
        int bytesRead = 0;
        long bytesWritten = 0;
        while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
        {
            outputStream.Write(buffer, 0, bytesRead);
            bytesWritten += bufferSize;
        }
    }
    static void Main(string[] args)
    {
        if (ScanFile.IsRunning) return;
        LogInit.Init(System.Reflection.Assembly.GetExecutingAssembly());
        LocalDatabase.WriteDiagnostic += message => Logging.LogWarn(message);
        try
        {
            global::Syvolio.Privelix.RestClients.UnityConfig.Register();
            // Progress and error are reset before any work, so a failure later in this run is what
            // replaygain_error shows.
            ScannerStore.SetSetting("replaygain_progress", "100");
            ScannerStore.SetSetting("replaygain_error", "");
            try
            {
                Syvolio.HomeDJ.Client.Shared.ProxyUtility.Init();
            }
            catch (Exception x)
            {
                Logging.LogError($"Failed to initialize proxy: {x.Message}");
                throw;
            }
            foreach (string interrupted in Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp")).GetFiles("*.rgerr").Select(file => file.FullName))
            {
                // A file that cannot be deleted is skipped silently.
                try { File.Delete(interrupted); } catch { }
            }
            string? inputFile = null;
            string? replayGainTarget = null;
            int trackNumber = 0;
            int segmentIndex = 0;
            if (args.Length > 0)
            {
                // The expected layout is: file, input path, target path, then an optional track
                // number and segment index; an unparsable number leaves 0, because TryParse sets
                // its out value to 0 on failure.
                if (args[0] == "file")
                {
                    inputFile = args[1];
                    replayGainTarget = args[2];
                    if (args.Length > 3) int.TryParse(args[3], out trackNumber);
                    if (args.Length > 4) int.TryParse(args[4], out segmentIndex);
                }
                else
                {
                    // A non-numeric argument makes int.Parse throw, which the outer handler
                    // records as the error.
                    _argThreads = int.Parse(args[0]);
                }
            }
            if (inputFile != null)
            {
                var message = string.Empty;
                // The message output is not used.
                ReplayGain replayGain = ReplayGainAnalyzer.GetReplayGain(inputFile, trackNumber, segmentIndex, false, out message);
                Syvolio.HomeDJ.ServiceModel.JsonSerializer.SerializeToFile(replayGainTarget, replayGain);
                return;
            }
            Analyze();
        }
        catch (Exception ex)
        {
            // Storing the error has its own guard so that a failing settings write still lets the
            // exception be logged.
            try { ScannerStore.SetSetting("replaygain_error", ex.ToString()); } catch { }
            Logging.LogError(ex.Message, ex);
        }
    }
    private static void Analyze()
    {
        // The mutex name hashes the upper-cased base directory, so each install has its own lock
        // and paths differing only in case share one; hex keeps the name to valid characters.
        string runKey = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(AppContext.BaseDirectory.ToUpperInvariant())));
        using var mutex = new Mutex(false, $@"Global\PrivelixReplayGain-{runKey}");
        bool owned;
        // WaitOne(0) does not wait, so a second instance returns at once; an abandoned mutex
        // counts as acquired by this thread.
        try { owned = mutex.WaitOne(0); }
        catch (AbandonedMutexException) { owned = true; }
        if (!owned) return;
        try
        {
            using var live = LiveWorkerStatus.Start("replaygain");
            using (var current = System.Diagnostics.Process.GetCurrentProcess()) current.PriorityClass = ProcessPriorityClass.BelowNormal;
            // Leftover run folders are cleared only while the mutex is held, when no other
            // instance of this install can be using them.
            AlbumReplayGainAnalyzer.ClearInterruptedWork();
            // Reconciliation runs only when no scan is running, scanning is enabled, and both a
            // token and a user name are set.
            if (!ScanFile.IsRunning && StreamerSettings.EnableReplayGainScan && StreamerSettings.Token != Guid.Empty && !string.IsNullOrWhiteSpace(StreamerSettings.UserName))
                ReplayGainReconciler.Run(true);
        }
        finally { mutex.ReleaseMutex(); }
    }
}
