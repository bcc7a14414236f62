/*
 * Turns a library track into an output audio file for streaming, and builds short cached preview
 * clips per track. Convert writes a .ctl file beside the output and works out a volume from
 * replay-gain data. It then either copies the source as is or runs a Transcoder process, while a
 * monitor thread polls ConverterLock so a killed track stops its process. Success is marked by a
 * .ctl.done file and failure by a .ctl.err file. GetPreview serialises work per track id, first
 * with an in-process striped lock and then with a named mutex. It then calls GetPreviewTracked,
 * which reports the outcome to PreviewCatalog, and GetPreviewCore, which reuses or produces files
 * in the Previews folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Timers;
using Enterprise;
using Enterprise.Diagnostics;
using Syvolio.HomeDJ;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Client.Shared.Transcoding;
using Syvolio.HomeDJ.Client.UnEncrypted;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.Extensions.Library;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Exceptions;
using Syvolio.HomeDJ.ServiceModel.Utils;

namespace Syvolio.Privelix.ServiceLib
{
    public class Converter
    {
        /// <summary>
        /// Source name passed as the first argument to the Logging calls in this class.
        /// </summary>
        private static string ClassName = "Converter";
        /// <summary>
        ///     converter process
        /// </summary>
        private static string _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Converters\");

        /// <summary>
        /// Maps a bitrate to an output quality tier by descending thresholds: 320 or more gives
        /// Highest, 256 High, 160 Good, 128 Fair and 96 FM. For example, 200 gives Good and 100
        /// gives FM. Zero gives Extreme, and any other value below 96, negatives included, falls
        /// back to FM.
        /// </summary>
        public Transcoder.OutQuality GetSourceQualityForOgg(int sourceBitrate)
        {
            if (sourceBitrate >= 320)
                return Transcoder.OutQuality.Highest;
            else if (sourceBitrate >= 256)
                return Transcoder.OutQuality.High;
            else if (sourceBitrate >= 160)
                return Transcoder.OutQuality.Good;
            else if (sourceBitrate >= 128)
                return Transcoder.OutQuality.Fair;
            else if (sourceBitrate >= 96)
                return Transcoder.OutQuality.FM;
            else if (sourceBitrate == 0)
                return Transcoder.OutQuality.Extreme;
            return Transcoder.OutQuality.FM;
        }

        /// <summary>
        /// Same thresholds and results as GetSourceQualityForOgg, kept as a separate method for MP3
        /// targets.
        /// </summary>
        public Transcoder.OutQuality GetSourceQualityForMp3(int sourceBitrate)
        {
            if (sourceBitrate >= 320)
                return Transcoder.OutQuality.Highest;
            else if (sourceBitrate >= 256)
                return Transcoder.OutQuality.High;
            else if (sourceBitrate >= 160)
                return Transcoder.OutQuality.Good;
            else if (sourceBitrate >= 128)
                return Transcoder.OutQuality.Fair;
            else if (sourceBitrate >= 96)
                return Transcoder.OutQuality.FM;
            else if (sourceBitrate == 0)
                return Transcoder.OutQuality.Extreme;
            return Transcoder.OutQuality.FM;
        }

        /// <summary>
        /// Produces outFile for the track and returns its path. A gain of null means the volume is
        /// taken from the track's own replay-gain data. A gain of -1000 means no gain is known, so
        /// volume stays 0 and the replay-gain scanner may be launched. Any other gain is used
        /// directly as the volume. Throws OperationCanceledException once ConverterLock reports the
        /// track killed. Throws ConversionFailedException when the process returns a nonzero result
        /// while the track is still running and not killed.
        /// </summary>
        public static string Convert(
            ConverterLock.ConverterLockKey lockKey,
            TrackInMemDbItem track,
            string outFile,
            QualityParser quality,
            int sourceBitrate,
            int? gain)
        {
            Logging.LogInfo(ClassName, nameof(Convert),
                $"ID {track.TrackId} conversion about to start.");

            // Only TrackInMemDbItem3 can turn this off. Seekable decides below whether MP3 is
            // forced to CBR and whether FLAC output goes through a temporary file.
            bool Seekable = true;

            if (track is TrackInMemDbItem3)
            {
                Seekable = ((TrackInMemDbItem3)track).Seekable;
            }           

            BackgroundProcess p = null;
            int result = 0;
            // The .done and .err marker files are named by appending to this path, so all three
            // sit next to outFile.
            string ctlFile = outFile + ".ctl";
            // Stereo is always requested for conversions; only previews pass false.
            var stereo = true;

            Logging.LogInfo(ClassName, nameof(Convert),
                $"Creating ctl file: {ctlFile} with gain: {gain}");

            // The control file holds the source path and is written before any decision is made,
            // so it exists even when the conversion later fails.
            File.WriteAllText(ctlFile, lockKey.SourceFilePath, Encoding.UTF8);

            TimeSpan startTime = TimeSpan.Zero;
            TimeSpan duration = TimeSpan.Zero;

            // An unparseable or empty StartTime or Duration becomes zero, which stands for the
            // whole track and is required by both direct-copy checks below.
            if (!TimeSpan.TryParse(lockKey.StartTime, out startTime))
            {
                startTime = TimeSpan.Zero;
            }

            if (!TimeSpan.TryParse(lockKey.Duration, out duration))
            {
                duration = TimeSpan.Zero;
            }

            Transcoder transcoder = null;
            Transcoder.OutQuality outQuality = quality.ToOutQuality(sourceBitrate);
            // A volume of 0 means no adjustment. It is also a precondition for direct copy, so any
            // nonzero gain forces a transcode.
            int volume = 0;

            // If no replay gain passed, lets use one that may have for the song, otherwise
            // we need to start the replaygain scanner
            if (gain != null)
            {
                // The -1000 sentinel leaves volume at 0; the track plays unadjusted while the
                // scanner may be started to fill in the data.
                if (gain == -1000)
                {
                    // The scanner is launched only when no process with that name is running and
                    // scanning is enabled in StreamerSettings. A failure to start it is swallowed
                    // so the conversion carries on.
                    if (Process.GetProcessesByName("Syvolio.HomeDJ.ReplayGain").Length == 0 &&
                        StreamerSettings.EnableReplayGainScan)
                    {
                        Logging.LogInfo(ClassName, nameof(Convert),
                            "Starting ReplayGain process because one of the song does not have record for replay gain.");

                        try
                        {
                            Process.Start(new ProcessStartInfo()
                            {
                                CreateNoWindow = true,
                                FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                                    "Syvolio.HomeDJ.ReplayGain"),
                                UseShellExecute = false,
                                WindowStyle = ProcessWindowStyle.Hidden
                            });
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // This warning is also logged when the scanner is already running; the
                        // appended value shows whether scanning is enabled.
                        Logging.LogWarn(
                            "ReplayGain process was not started. Is it enabled? " +
                            StreamerSettings.EnableReplayGainScan.ToString());
                    }
                }
                else
                {
                    volume = (int)gain;
                }
            }
            else
            {
                // With no gain passed, TrackInMemDbItem3 supplies a nullable ReplayGainVolume.
                // Null and -1000 are both treated as missing data.
                if (track is TrackInMemDbItem3)
                {
                    Logging.LogInfo(ClassName, nameof(Convert), "Found TrackInMemDbItem3");

                    if (((TrackInMemDbItem3)track).ReplayGainVolume == null ||
                        ((TrackInMemDbItem3)track).ReplayGainVolume.Value == -1000)
                    {
                        if (Process.GetProcessesByName("Syvolio.HomeDJ.ReplayGain").Length == 0 &&
                            StreamerSettings.EnableReplayGainScan)
                        {
                            Logging.LogInfo(ClassName, nameof(Convert),
                                "Starting ReplayGain process because one of the song does not have record for replay gain.");

                            try
                            {
                                Process.Start(new ProcessStartInfo()
                                {
                                    CreateNoWindow = true,
                                    FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                                        "Syvolio.HomeDJ.ReplayGain"),
                                    UseShellExecute = false,
                                    WindowStyle = ProcessWindowStyle.Hidden
                                });
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            Logging.LogWarn(
                                "ReplayGain process is already running. Is it enabled? " +
                                StreamerSettings.EnableReplayGainScan.ToString());
                        }
                    }
                    else
                    {
                        Logging.LogInfo(ClassName, nameof(Convert),
                            $"MAX VOLUME PASSED: {((TrackInMemDbItem3)track).ReplayGainVolume.Value} dB");
                        volume = ((TrackInMemDbItem3)track).ReplayGainVolume.Value;
                    }
                }
                else
                {
                    Logging.LogWarn("TrackInMemDbItem3 NOT FOUND");

                    // Other track types read gain through GetReplayGain, and the value is used
                    // only when the result is complete.
                    var replayGain = track.GetReplayGain();

                    if (replayGain != null && replayGain.IsComplete)
                    {
                        // Flooring rounds toward negative infinity, so 3.7 becomes 3 and -2.3
                        // becomes -3.
                        volume = (int)Math.Floor(replayGain.MaxVolume);
                        Console.WriteLine("");
                        Logging.LogInfo(ClassName, nameof(Convert),
                            $"--> REPLAY GAIN {volume}dB for '{lockKey.SourceFilePath}'");
                        Console.WriteLine("");
                    }
                    else
                    {
                        // The whole lookup-and-launch block sits in a catch-all, so a failed
                        // process start never stops the conversion.
                        try
                        {
                            Console.WriteLine("");
                            Logging.LogInfo(ClassName, nameof(Convert),
                                $"--> NO REPLAY GAIN STAT FOUND FOR: {lockKey.SourceFilePath}");
                            Console.WriteLine("");

                            if (Process.GetProcessesByName("Syvolio.HomeDJ.ReplayGain").Length == 0 &&
                                StreamerSettings.EnableReplayGainScan)
                            {
                                Process.Start(new ProcessStartInfo()
                                {
                                    CreateNoWindow = true,
                                    FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                                        "Syvolio.HomeDJ.ReplayGain"),
                                    UseShellExecute = false,
                                    WindowStyle = ProcessWindowStyle.Hidden
                                });
                            }
                            else
                            {
                                Logging.LogWarn(
                                    "ReplayGain process was not started. Is it enabled? " +
                                    StreamerSettings.EnableReplayGainScan.ToString());
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // Transcoding is the default; only the two direct-copy checks below can switch it off.
            bool convert = true;

            // MP3 direct copy needs no gain, MP3 on both sides and the whole track. The source
            // bitrate must also be known and not above the target. For example, a 192 source
            // against a 256 target is copied, while a source bitrate of 0 is never copied because
            // it must be positive.
            if (volume == 0 && lockKey.SourceFilePath.ToLower().EndsWith(".mp3") &&
                outFile.ToLower().EndsWith(".mp3") && startTime == TimeSpan.Zero && duration == TimeSpan.Zero)
            {
                int bitrateMP3 = outQuality.ToMp3Bitrate();

                if (sourceBitrate > 0 && sourceBitrate <= bitrateMP3)
                {
                    Logging.LogInfo(ClassName, nameof(Convert),
                        $"MP3 DIRECT COPY '{lockKey.SourceFilePath}'");
                    convert = false;
                }
            }

            // FLAC direct copy reads the source sample rate through TagLib, using the credential
            // for the file's UNC share. Only the three Extreme tiers can clear convert. Under
            // Extreme a 44100 Hz file is copied and a 96000 Hz file is transcoded. Under
            // ExtremeHiRes the limit is 96000 Hz, and under ExtremeHD it is 192000 Hz. A sample
            // rate of 0 or any other tier keeps convert true.
            if (volume == 0 && lockKey.SourceFilePath.ToLower().EndsWith(".flac") &&
                outFile.ToLower().EndsWith(".flac") && startTime == TimeSpan.Zero && duration == TimeSpan.Zero)
            {
                string sourceFilePath = lockKey.SourceFilePath;
                using(var f = TagLib.File.Create(sourceFilePath, TagLib.ReadStyle.Average,
                    HomeDJ.Configuration.StreamerSettings.GetCredential(Utilities.GetUNCShare(sourceFilePath))))
                {
                    int sampleRate = f.Properties.AudioSampleRate;

                    if (sampleRate > 0)
                    {
                        switch (outQuality)
                        {
                            case Transcoder.OutQuality.Extreme:
                                convert = sampleRate > 48000;
                                break;
                            case Transcoder.OutQuality.ExtremeHiRes:
                                convert = sampleRate > 96000;
                                break;
                            case Transcoder.OutQuality.ExtremeHD:
                                convert = sampleRate > 192000;
                                break;
                        }
                    }
                }

                if (!convert)
                {
                    Logging.LogInfo(ClassName, nameof(Convert),
                        $"FLAC DIRECT COPY '{lockKey.SourceFilePath}'");
                }
            }

            // When set, the transcoder writes to this file under TEMP and the result is renamed
            // onto outFile on success. When null, the output is streamed into outFile through the
            // stream passed to the process.
            string? tempOutFile = null;
            if (convert)
            {
                // Extension without its dot, lower-cased, e.g. ".MP3" becomes "mp3". The
                // "stdout.<ext>" destination stays in use whenever no temporary file is chosen.
                string outExtension = Path.GetExtension(outFile).Replace(".", "").ToLower();
                string destFilePath = $"stdout.{outExtension}";

                if (Seekable && outExtension == "mp3")
                {
                    // This changes the caller's QualityParser object, so the change is visible
                    // after Convert returns.
                    quality.Algorithm = BitrateAlgorithmEnum.CBR;
                }

                if (Seekable)
                {
                    // FLAC written to a temporary file can have seek points added by
                    // makeFlacSeekable before it replaces outFile.
                    if (outExtension == "flac")
                    {
                        tempOutFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"TEMP", Guid.NewGuid().ToString() + ".flac");
                        destFilePath = tempOutFile;
                    }
                    else if (outExtension == "mp3" && quality.Algorithm == BitrateAlgorithmEnum.ABR)
                    {
                        tempOutFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"TEMP", Guid.NewGuid().ToString() + ".mp3");
                        destFilePath = tempOutFile;
                    }                   
                }

                // Start and duration are truncated to whole seconds, so a start of 00:01:30.7 is
                // passed as 90.
                transcoder = new Transcoder(false, lockKey.SourceFilePath,
                    destFilePath, stereo,
                    outQuality,
                    (int)startTime.TotalSeconds, (int)duration.TotalSeconds, volume, 25);

                // A target bitrate is set only for MP3 and OGG. It is the parser's bitrate under
                // CBR and 0 for any other algorithm.
                if (quality.Codec == CodecEnum.MP3 || quality.Codec == CodecEnum.OGG)
                {
                    transcoder.TargetBitrate = quality.Algorithm == BitrateAlgorithmEnum.CBR ? quality.ToBitrate() : 0;                    
                }

                p = transcoder.GetProcess(true);
            }
            else
            {
                // Direct copy goes through SourceFile.CopyToLocal with the share credential.
                // WriteDoneFile runs only if the copy returns without error; a failure is logged
                // and rethrown.
                try
                {
                    Logging.LogInfo("COPY: " + lockKey.SourceFilePath + " TO -> " + outFile);
                    SourceFile.CopyToLocal(lockKey.SourceFilePath, outFile,
                        HomeDJ.Configuration.StreamerSettings.GetCredential(Utilities.GetUNCShare(lockKey.SourceFilePath)));

                    WriteDoneFile(ctlFile, outFile);
                }
                catch (Exception err)
                {
                    Logging.LogError($"Failed to copy file {lockKey.SourceFilePath}. Error: {err.Message}", err);
                    throw err;
                }
            }

            Logging.LogInfo(ClassName, nameof(Convert),
                $"Converting {lockKey.SourceFilePath} from {lockKey.StartTime} for {lockKey.Duration}");

            bool usingShortPollTimeout = false;

            // A process exists only when convert was chosen. If the track is already killed,
            // nothing runs and the final check at the end throws the cancellation.
            if (p != null && !ConverterLock.IsKilled(track.TrackId))
            {
                if (p != null)
                {
                    // Registers the process with ConverterLock under this lock key before it
                    // starts.
                    ConverterLock.SetConverterProcess(lockKey, p);

                    // The monitor waits one second, then checks once a second while ConverterLock
                    // reports the track running. When the track is killed it kills the process and
                    // exits, and a failed Kill also ends the loop. Its own errors are only logged
                    // and never reach the caller.
                    Thread thread = new Thread(delegate ()
                    {
                        try
                        {
                            Thread.Sleep(1000);

                            Logging.LogInfo("STARTING CONVERSION STOP MONITOR FOR: " + track.TrackId.ToString());

                            while (ConverterLock.IsRunning(track.TrackId))
                            {
                                if (ConverterLock.IsKilled(track.TrackId))
                                {
                                    try
                                    {
                                        Logging.LogInfo("KILLING CONVERSION FOR: " + track.TrackId.ToString());
                                        p.Kill();
                                        break;
                                    }
                                    catch
                                    {
                                        break;
                                    }
                                }

                                Thread.Sleep(1000);
                            }

                            return;
                        }
                        catch (Exception err)
                        {
                            Logging.LogWarn("Conversion stop monitor failed with error: " + err.Message);
                            return;
                        }
                        finally
                        {
                            Logging.LogInfo("STOP CONVERSION THREAD FINISHED.");
                        }
                    });

                    try
                    {
                        // Stays null when a temporary file is used. A using block over a null
                        // stream is allowed and disposes nothing.
                        Stream fileStream = null;

                        if (tempOutFile == null)
                        {
                            // Append keeps any bytes already in outFile. FileShare.ReadWrite lets
                            // other handles open the file while it grows.
                            fileStream = new FileStream(outFile, FileMode.Append,
                                FileAccess.Write, FileShare.ReadWrite);
                        }

                        using (fileStream)
                        {
                            Logging.LogInfo(ClassName, nameof(Convert),
                                $"Starting process result {usingShortPollTimeout}");

                            // Reports the process start and its arguments to
                            // HomeServerServicesClient under the label "ffmpeg".
                            HomeServerServicesClient.LogPortOpeningProcess(0, "ffmpeg", track.TrackId.ToString(), 0,
                                p.StartInfo.Arguments);

                            // The monitor starts before the process because p.Start hands back the
                            // result only after the run; starting it later could not kill a
                            // running conversion.
                            thread.Start();

                            result = p.Start(null, ProcessPriorityClass.Normal, null, fileStream);
                        }

                        Logging.LogInfo("IS KILLED? " + ConverterLock.IsKilled(track.TrackId).ToString());

                        // A kill during the run always ends in cancellation, whatever result code
                        // the process returned.
                        if (ConverterLock.IsKilled(track.TrackId))
                        {
                            throw new OperationCanceledException();
                        }

                        Logging.LogInfo(ClassName, nameof(Convert),
                            $"Process ended result {result}");

                        if (result == 0)
                        {
                            // The result of makeFlacSeekable is not checked here. The old outFile
                            // is deleted first so the move onto its name can proceed.
                            if (tempOutFile != null)
                            {
                                if (outFile.ToLower().EndsWith(".flac"))
                                {
                                    makeFlacSeekable(tempOutFile);
                                }
                                FileUtils.DeleteIt(outFile);
                                File.Move(tempOutFile, outFile);
                            }

                            if (ConverterLock.IsKilled(track.TrackId))
                            {
                                throw new OperationCanceledException();
                            }

                            // The done marker is written only after the last kill check, so a
                            // cancelled conversion never gets one.
                            WriteDoneFile(ctlFile, outFile);
                        }
                        else if (ConverterLock.IsRunning(track.TrackId) && !ConverterLock.IsKilled(track.TrackId))
                        {
                            throw new ConversionFailedException($"Conversion failed with error: {result}. Error: {p.ErrorText}");
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellations are rethrown as they are, so they never produce an .err
                        // file.
                        throw;
                    }
                    catch (Exception err)
                    {
                        // Any other failure leaves its message in a .ctl.err file before being
                        // rethrown.
                        File.WriteAllText(ctlFile + ".err", err.Message);
                        throw;
                    }
                    finally
                    {
                        // The transcoder is closed on every exit from the conversion block,
                        // whether it succeeds, fails or is cancelled.
                        transcoder.Close();
                    }
                }
                else
                {
                    try
                    {
                        Logging.LogInfo(ClassName, nameof(Convert),
                            $"Streaming direct file '{lockKey.SourceFilePath}'");

                        if (outFile.ToLower().EndsWith(".flac"))
                        {
                            var tempFlacFile = Path.Combine(
                                AppDomain.CurrentDomain.BaseDirectory, @"TEMP", Guid.NewGuid().ToString() + ".flac");

                            using (Stream inStream =
                                   SourceFile.OpenRead(lockKey.SourceFilePath,
                                       StreamerSettings.GetCredential(Utilities.GetUNCShare(lockKey.SourceFilePath))))
                            {
                                using (Stream outStream =
                                       new FileStream(tempFlacFile, FileMode.Create, FileAccess.Write,
                                           FileShare.ReadWrite))
                                {
                                    inStream.CopyTo(outStream);
                                }
                            }

                            if (ConverterLock.IsKilled(track.TrackId))
                            {
                                throw new OperationCanceledException();
                            }

                            makeFlacSeekable(tempFlacFile);

                            if (ConverterLock.IsKilled(track.TrackId))
                            {
                                throw new OperationCanceledException();
                            }

                            FileUtils.DeleteIt(outFile);
                            File.Move(tempFlacFile, outFile);
                        }
                        else
                        {
                            HomeServerServicesClient.LogPortOpeningProcess(0, "copy", track.TrackId.ToString(), 0,
                                lockKey.SourceFilePath);

                            using (Stream inStream =
                                   SourceFile.OpenRead(lockKey.SourceFilePath,
                                       StreamerSettings.GetCredential(Utilities.GetUNCShare(lockKey.SourceFilePath))))
                            {
                                StdoutToFile(inStream, outFile, track.TrackId);
                            }
                        }

                        WriteDoneFile(ctlFile, outFile);
                    }
                    catch (OperationCanceledException)
                    {
                        try
                        {
                            ConverterLock.Kill(track.TrackId);
                        }
                        catch
                        { }

                        throw;
                    }
                    catch (Exception err)
                    {
                        File.WriteAllText(ctlFile + ".err", err.Message);
                        throw;
                    }
                }
            }
            else if (transcoder != null)
            {
                transcoder.Close();
            }

            // Final kill check; it also covers the copy path and processes that were never
            // started.
            if (ConverterLock.IsKilled(track.TrackId))
            {
                throw new OperationCanceledException();
            }

            return outFile;
        }

        /// <summary>
        /// Runs metaflac.exe from the Converters folder to add a seek point every second to the
        /// file in place, then waits for it to exit. Returns false and logs an error on a nonzero
        /// exit code. An exception from Process.Start, such as a missing executable, propagates to
        /// the caller.
        /// </summary>
        static bool makeFlacSeekable(string inFile)
        {
            using (Process p = new Process())
            {
                p.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    "Converters",
                    "metaflac.exe");
                p.StartInfo.Arguments = $"--add-seekpoint=1s \"{inFile}\"";
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                Logging.LogInfo(ClassName, nameof(makeFlacSeekable), p.StartInfo.Arguments);

                p.Start();
                p.WaitForExit();

                int result = p.ExitCode;
                Logging.LogInfo(ClassName, nameof(makeFlacSeekable),
                    "Finished with code: " + result.ToString());

                if (result != 0)
                {
                    Logging.LogError("Failed to put seek points into flac file: " + inFile);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sixty-four lock objects striped by track id, so ids 5 and 69 share a lock. These
        /// serialise threads within this process only; the named mutex below covers other
        /// processes.
        /// </summary>
        static object[] previewLocks = Enumerable.Range(0, 64).Select(_ => new object()).ToArray();
        /// <summary>
        /// Mutex names carry a hex SHA-256 of the upper-cased base directory, so installs in
        /// different folders get different mutexes and paths differing only in case get the same
        /// one. The Global prefix puts the name in the machine-wide namespace on Windows.
        /// </summary>
        private static readonly string previewMutexPrefix =
            "Global\\PrivelixPreviewFile-" +
            System.Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(AppContext.BaseDirectory.ToUpperInvariant()))) + "-";

        /// <summary>
        /// Writes a .ctl.done marker only when outFile exists and is larger than 10,000 bytes; a
        /// smaller output gets no marker. Every error is swallowed, so a missing marker is the only
        /// sign of trouble.
        /// </summary>
        private static void WriteDoneFile(string ctlFile, string outFile)
        {
            try
            {
                if (File.Exists(outFile) && new FileInfo(outFile).Length > 10_000)
                {
                    File.WriteAllText(ctlFile + ".done", "done");
                }
            }
            catch { }
        }

        /// <summary>
        /// Appends the stream to filePath in 65535-byte chunks. After each read it checks for a
        /// kill; if killed, it closes the source, drops the chunk just read and throws
        /// OperationCanceledException.
        /// </summary>
        private static void StdoutToFile(Stream stream, string filePath, long trackId)
        {
            byte[] data = new byte[65535];

            using (Stream outStream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            {
                int read = 0;
                while ((read = stream.Read(data, 0, data.Length)) > 0)
                {
                    if (ConverterLock.IsKilled(trackId))
                    {
                        try
                        {
                            stream.Close();
                        }
                        catch
                        {
                        }

                        throw new OperationCanceledException();
                    }

                    outStream.Write(data, 0, read);
                }
            }
        }

        public static byte[] GetPreview(
            long trackId,
            TrackInMemDbItem? intrack,
            out string? previewFilePath)
        {
            // Casting to ulong keeps negative ids in range: -1 becomes the largest ulong, which
            // modulo 64 gives stripe 63.
            lock (previewLocks[(int)((ulong)trackId % 64)])
            {
                using (var previewMutex = new Mutex(false, previewMutexPrefix + trackId.ToString()))
                {
                    try
                    {
                        // An AbandonedMutexException means the previous owner exited without
                        // releasing, but this thread still gains ownership, so the exception is
                        // ignored and work continues.
                        previewMutex.WaitOne();
                    }
                    catch (AbandonedMutexException)
                    {
                    }

                    try
                    {
                        return GetPreviewTracked(trackId, intrack, out previewFilePath);
                    }
                    finally
                    {
                        // Released in finally so a failed preview never leaves the mutex held for
                        // other processes.
                        previewMutex.ReleaseMutex();
                    }
                }
            }
        }

        /// <summary>
        /// Records the outcome in PreviewCatalog: Ready with the file path on success, Failed with
        /// the exception on error. A catalog error is only logged, so it cannot replace the preview
        /// result or hide the original exception, which is rethrown unchanged.
        /// </summary>
        private static byte[] GetPreviewTracked(
            long trackId,
            TrackInMemDbItem? intrack,
            out string? previewFilePath)
        {
            previewFilePath = null;

            try
            {
                var preview = GetPreviewCore(trackId, intrack, out previewFilePath);
                try { PreviewCatalog.Current.Ready(trackId, previewFilePath); }
                catch (Exception err) { Logging.LogError("Unable to record preview file: " + previewFilePath, err); }
                return preview;
            }
            catch (Exception err)
            {
                try { PreviewCatalog.Current.Failed(trackId, err); }
                catch (Exception reportError) { Logging.LogError("Unable to record preview failure.", reportError); }
                throw;
            }
        }

        /// <summary>
        /// Looks for a non-empty cached preview first: the .preview file, then the .preview.mp3
        /// file. When the caller passed a track, only the path is wanted and an empty array is
        /// returned; otherwise the file's bytes are returned. Empty cache files are ignored here.
        /// </summary>
        private static byte[] GetPreviewCore(
            long trackId,
            TrackInMemDbItem? intrack,
            out string? previewFilePath)
        {
            string baseDirectory =
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Previews") + Path.DirectorySeparatorChar;

            Directory.CreateDirectory(baseDirectory);

            string outFile = baseDirectory + trackId + ".preview";
            string nonReadableOutFile = baseDirectory + trackId + ".preview.mp3";

            previewFilePath = outFile;

            if (File.Exists(outFile) && new FileInfo(outFile).Length > 0)
            {
                if (intrack != null)
                {
                    return Array.Empty<byte>();
                }
                else
                {
                    return File.ReadAllBytes(outFile);
                }
            }
            else if (File.Exists(nonReadableOutFile) && new FileInfo(nonReadableOutFile).Length > 0)
            {
                previewFilePath = nonReadableOutFile;

                if (intrack != null)
                {
                    return Array.Empty<byte>();
                }
                else
                {
                    return File.ReadAllBytes(nonReadableOutFile);
                }
            }

            // Absolute second in the source at which the preview begins; it is passed to the
            // transcoder as its start time.
            int song_position = 25;
            TrackInMemDbItem? track = intrack;

            if (track == null)
            {
                Logging.LogInfo("Requesting track information for: " + trackId.ToString());
                // Without a supplied track, the track is looked up in InMemDb using the current
                // session's security token.
                track = InMemDb.Current.GetTrack(Session.Current.SecurityToken, trackId);
                Logging.LogInfo("Track information for " + trackId.ToString() + " found? " + (track != null).ToString());
            }

            // The preview is taken from the middle of the track; short tracks start at the opening.
            int previewStart = 25;
            int preview_duration = 25;

            if (track != null)
            {
                // Reports the track to PreviewCatalog before any file work is done.
                PreviewCatalog.Current.Observe(new[] { track }, null);

                // For 200 seconds this gives start 25 and duration 25. For 30 seconds it gives
                // start 5 and duration 25. For 10 seconds it gives start 0 and duration 10. A
                // length of 0 or less falls back to 25 and 25.
                previewStart = track.Seconds > 0 ? Math.Min(25, Math.Max(0, track.Seconds - 25)) : 25;
                preview_duration = track.Seconds > 0 ? Math.Min(25, track.Seconds - previewStart) : 25;
                song_position = previewStart;

                // A track StartTime is added to the preview offset, so 00:00:10 plus 25 gives
                // position 35. When no track was supplied and the position passes 30, a 100-byte
                // zero-filled array is returned and no file is produced.
                if (!string.IsNullOrEmpty(track.StartTime))
                {
                    TimeSpan t = new TimeSpan();
                    t = t.FromFFMpeg(track.StartTime);
                    song_position = (int)t.TotalSeconds + previewStart;

                    if (intrack == null && song_position > 30)
                    {
                        return new byte[100];
                    }
                }
            }
            else
            {
                // A missing track raises NotFoundException, which GetPreviewTracked records as a
                // failure.
                throw new NotFoundException($"Track {trackId} not found.");
            }

            // A zero-length preview left from an earlier attempt is removed so it is regenerated.
            if (File.Exists(outFile) && new FileInfo(outFile).Length == 0)
            {
                File.Delete(outFile);
            }

            if (!File.Exists(outFile))
            {
                Logging.LogInfo(ClassName, nameof(GetPreview), $"PREVIEW: {track.SourceFilePath}");

                // Working files for this track left by earlier runs are deleted; any that cannot
                // be deleted because of an IOException are left in place.
                foreach (string name in Directory.EnumerateFiles(baseDirectory, trackId + ".*.working.mp3"))
                {
                    try { File.Delete(name); }
                    catch (IOException) { }
                }

                // A GUID in "N" form (32 hex digits, no hyphens) makes the working name unique.
                // The final .preview name appears only after a successful move, so no reader sees
                // a partial preview.
                string workingFile = Path.Combine(
                    baseDirectory,
                    trackId + "." + Guid.NewGuid().ToString("N") + ".working.mp3");

                try
                {
                    // Previews are mono at Preview quality, with volume -2000 and the preview
                    // offset as the last argument.
                    Transcoder transcoder = new Transcoder(false, track.SourceFilePath, workingFile, false
                        , Transcoder.OutQuality.Preview, song_position, preview_duration, -2000, previewStart);
                    try
                    {
                        transcoder.Run(-1, null);
                    }
                    finally
                    {
                        transcoder.Close();
                    }

                    // A missing or empty working file is treated as a failed conversion, even if
                    // the transcoder raised no error.
                    if (!File.Exists(workingFile) || new FileInfo(workingFile).Length == 0)
                    {
                        throw new IOException("Preview conversion produced no audio.");
                    }

                    // This File.Move overload throws if outFile already exists, which the locks
                    // and the checks above are there to prevent.
                    File.Move(workingFile, outFile);
                }
                finally
                {
                    // On a failed run the leftover working file is removed; after a successful
                    // move it no longer exists, so nothing is deleted.
                    if (File.Exists(workingFile))
                    {
                        File.Delete(workingFile);
                    }
                }

                // The result matches a cache hit: an empty array when a track was supplied, the
                // file's bytes otherwise.
                if (File.Exists(outFile) && new FileInfo(outFile).Length > 0)
                {
                    if (intrack != null)
                    {
                        return Array.Empty<byte>();
                    }
                    else
                    {
                        return File.ReadAllBytes(outFile);
                    }
                }
                else
                {
                    throw new NotFoundException("Preview files not generated.");
                }
            }

            // Reached only when outFile exists at the check above; a 100-byte zero-filled array is
            // returned instead of the file's contents.
            return new byte[100];
        }
    }
}
