/*
 * Finds a track's ReplayGain value, first from its existing tags and otherwise by measuring it
 * with external tools in the converters folder. Disc images are first cut to one track using
 * stored cue metadata. Files without gain tags are then copied, or converted by ffmpeg, into a
 * temporary FLAC or MP3 file under Temp, and metaflac or mp3gain computes the gain on that copy.
 * The result comes back as a ReplayGain, or as null with a message in error. A failed attempt that
 * used stream copy is retried once with forced conversion to FLAC.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Enterprise;
using Enterprise.Diagnostics;
using TagLib;
using File = System.IO.File;
using Syvolio.HomeDJ.Client.UnEncrypted;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ServiceModel;

namespace Syvolio.HomeDJ.Client.Shared
{
    public class ReplayGainAnalyzer
    {
        /// <summary>
        /// Format slots: {0} input, {1} output, {2} codec; '-map 0:a?' keeps only audio streams,
        /// and the '?' lets ffmpeg proceed if there are none.
        /// </summary>
        private static string ARG_STR = @" -i ""{0}""  -map 0:a?  -acodec {2} ""{1}""";
        /// <summary>
        /// Cue variant: {1} start and {2} duration in seconds cut the segment with -ss and -t, {3}
        /// is the output and {4} the codec.
        /// </summary>
        private static string ARG_STR_CUE = @" -i ""{0}""  -map 0:a?  -ss {1} -t {2}  -acodec {4} ""{3}""";
        private static string ARG_METAFLAC = @" --add-replay-gain ""{0}""";
        private static string ARG_MP3GAIN = @" -s r -o ""{0}""";
        /// <param name="cueStart">In Seconds</param>
        /// <param name="cueDuration">In Seconds</param>
        public static ReplayGain GetReplayGain(string file, int cueStart, int cueDuration, bool forceConversion,out string error)
        {
            // ret starts with MaxVolume 0 and IsComplete false; each successful path sets
            // IsComplete before returning.
            var ret = new ReplayGain();
            var args = string.Empty;
            var temp = "";
            // The default output codec is 16-bit stereo 44.1 kHz FLAC. It becomes "copy" only for
            // untagged FLAC or MP3 input when conversion is not forced, and that value also
            // decides the retry in the catch below.
            var codec = "flac -ac 2 -ar 44100  -sample_fmt s16";
            try
            {
                var ext = Path.GetExtension(file).ToLower();
                // The temp name gets a fresh GUID per call so concurrent analyses do not collide;
                // MP3 input gets an .mp3 name and everything else .flac, and the name is changed
                // to .flac later when a real conversion happens.
                if (ext == ".mp3")
                {
                    temp = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp", string.Format("{0}.mp3", Guid.NewGuid()));
                }
                else
                {
                    temp = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp", string.Format("{0}.flac", Guid.NewGuid()));
                }
                Logging.LogInfo("TEMP FILE: " + temp);
                ret.FilePath = file;
                ret.MaxVolume = 0;
                var isUNC = file.StartsWith(@"\\");
                BackgroundProcess proc = null;
                string isoTemp = null;
                try
                {
                    // Disc-image path: the cue stored for this file is looked up, the track whose
                    // start matches cueStart is extracted to a .dff file in Temp, and processing
                    // continues on that file as a whole track.
                    if (ext == ".iso")
                    {
                        long size=0;
                        string folder = Crypto.GetFolderEncodedName(Path.GetDirectoryName(file), out size);
                        var isoCueFile = global::Privelix.LocalStorage.LibraryStore.Current.Cue(file)
                            ?? throw new FileNotFoundException($"No ISO CUE metadata in SQLite for: {file}");
                        var isoCue = IsoExtractor.ReadStoredCue(isoCueFile);
                        // The match is by start time only; a cueStart that is not a track start
                        // gives a negative index and the request fails here.
                        int tIdx = isoCue.GetIndexByStartTime(TimeSpan.FromSeconds(cueStart));
                        if (tIdx < 0)
                        {
                            throw new IndexOutOfRangeException("Unable to find track index in cue: " + isoCue + " for start time: " + cueStart);
                        }
                        Logging.LogInfo($"Found track index: {tIdx} for ISO cue start: {cueStart}");
                        // Zeroed because the extracted file already holds only this track, so no
                        // further cutting is needed and the tag lookup below is attempted.
                        cueStart = 0;
                        cueDuration = 0;
                        // The name combines a hash of the image name with the track index, e.g.
                        // index 2 gives "<hash>_2_iso.dff", and an existing file of that name is
                        // reused instead of being extracted again.
                        var isoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp", Crypto.HashToFileNameCI(Path.GetFileNameWithoutExtension(file)) + "_" + tIdx + "_iso.dff");
                        if (!File.Exists(isoPath))
                        {
                            // The extractor is given tIdx + 1 rather than the zero-based cue
                            // index.
                            IsoExtractor.Extract(file, isoPath, tIdx + 1, false, ProcessPriorityClass.AboveNormal);
                        }
                        file = isoPath;
                        ext = Path.GetExtension(file).ToLower();
                        // Remembered so the inner finally deletes the extracted track once the
                        // gain is measured; isUNC is cleared because the extracted copy is local.
                        isoTemp = file;
                        isUNC = false;
                    }
                    // Tags are read only for a whole file and only when conversion is not forced,
                    // so a cue segment is always measured.
                    if (cueStart == 0 && cueDuration == 0 && !forceConversion)
                    {
                        Logging.LogInfo("Looking in tags for: " + file);
                        int? val;
                        // UNC paths pass the share's stored credential both to the existence check
                        // and to TagLib; local paths open TagLib without credentials.
                        if (isUNC)
                        {
                            var share = Utilities.GetUNCShare(file);
                            if (!SourceFile.Read<bool>(file, StreamerSettings.GetCredential(share), () => System.IO.File.Exists(file)))
                            {
                                throw new FileNotFoundException();
                            }
                            using (var f = TagLib.File.Create(file, ReadStyle.None, StreamerSettings.GetCredential(share)))
                            {
                                // IsComplete is true if either gain tag exists; the track gain
                                // goes to MaxVolume and the album gain to Gain, so a file with
                                // only a track tag leaves Gain unset.
                                ret.IsComplete = f.Tag.ReplayGainTrack != null || f.Tag.ReplayGainAlbum != null;
                                val = f.Tag.ReplayGainTrack;
                                if (val.HasValue)
                                    ret.MaxVolume = f.Tag.ReplayGainTrack.Value;
                                val = f.Tag.ReplayGainAlbum;
                                if (val.HasValue)
                                    ret.Gain = f.Tag.ReplayGainAlbum.Value;
                            }
                        }
                        else
                        {
                            if (!SourceFile.Read<bool>(file, StreamerSettings.GetCredential(Utilities.GetUNCShare(file)), () => System.IO.File.Exists(file)))
                            {
                                throw new FileNotFoundException();
                            }
                            using (var f = TagLib.File.Create(file, ReadStyle.None, null))
                            {
                                ret.IsComplete = f.Tag.ReplayGainTrack != null || f.Tag.ReplayGainAlbum != null;
                                val = f.Tag.ReplayGainTrack;
                                if (val.HasValue)
                                    ret.MaxVolume = f.Tag.ReplayGainTrack.Value;
                                val = f.Tag.ReplayGainAlbum;
                                if (val.HasValue)
                                    ret.Gain = f.Tag.ReplayGainAlbum.Value;
                                ret.FromTags = true;
                            }
                        }
                    }

                    // A tag hit returns here without touching the temp file; the outer finally
                    // still tries to delete the unused temp path.
                    if (ret.IsComplete)
                    {
                        error = string.Empty;
                        ret.FromTags = true;
                        return ret;
                    }
                    else
                    {
                        Logging.LogInfo("In tags not found for: " + file);
                        // Stream copy is allowed only for FLAC and MP3, the formats metaflac and
                        // mp3gain read directly, and only on an unforced attempt.
                        if (ext == ".flac" || ext == ".mp3")
                        {
                            if (forceConversion == false)
                            {
                                codec = "copy";
                                Logging.LogInfo("Codec copy for: " + file);
                            }
                        }
                        // Any real conversion produces FLAC, so an .mp3 temp name is switched to
                        // .flac; this later routes the file to metaflac instead of mp3gain, e.g.
                        // an MP3 cue segment with forced conversion is measured as FLAC.
                        if (codec != "copy")
                        {
                            temp = temp.Replace(".mp3", ".flac");
                            Logging.LogInfo("TEMP FILE CHANGE TO " + temp + " for: " + file);
                        }

                        // A positive duration means a cue segment, which always goes through
                        // ffmpeg even with stream copy; a whole file with copy needs no ffmpeg and
                        // is copied byte for byte below.
                        if (cueDuration > 0)
                        {
                            Console.WriteLine(string.Format("Getting RG from file {0} from {1} for {2}", file, cueStart, cueDuration));
                            args = string.Format(ARG_STR_CUE, file, cueStart.ToString(), cueDuration.ToString(), temp, codec);
                            Logging.LogInfo("ARGS TO PROCESS CUE : " + args);
                        }
                        else
                        {
                            Console.WriteLine(string.Format("Getting RG from file {0}", file));
                            if (codec != "copy")
                            {
                                args = string.Format(ARG_STR, file, temp, codec);
                                Logging.LogInfo("ARGS TO PROCESS FILE : " + args);
                            }
                            else
                            {
                                args = null;
                                Logging.LogInfo("NO ARGS FOR: " + file);
                            }
                        }

                        if (args != null)
                        {
                            string converter = "ffmpeg.exe";

                            using (var src=new LocalSource(file))
                            {
                                // The quoted source path in the arguments is replaced with
                                // src.Path; this works only because ARG_STR and ARG_STR_CUE wrap
                                // the input in quotes exactly this way.
                                string args2=args.Replace($"\"" + file + "\"", $"\"" + src.Path + "\"");
                                proc = new BackgroundProcess(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "converters", converter), args2);
                                Logging.LogInfo($"Convert '{file}' with args: '{args2}'");
                                // The return code is only logged; success is judged below by
                                // whether the temp file exists.
                                int rc = proc.Start(null, ProcessPriorityClass.Idle);
                                Logging.LogInfo("Converter RC: " + rc + " FOR: " + file);
                            }
                        }
                        else
                        {
                            // The whole-file copy reads through SourceFile with the share
                            // credential, so UNC sources work without ffmpeg.
                            using (var source = SourceFile.OpenRead(file, StreamerSettings.GetCredential(Utilities.GetUNCShare(file))))
                            {
                                using (var dest = File.OpenWrite(temp))
                                {
                                    Logging.LogInfo(string.Format("Copy '{0}' to '{1}'", file, temp));
                                    source.CopyTo(dest);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Runs before measuring: the converter is released and any extracted disc
                    // track deleted, while the temp file stays for the gain tools.
                    if (proc != null)
                        proc.Dispose("Finished Replay Gain");
                    if (isoTemp != null)
                        FileUtils.Delete(isoTemp);
                }
                // A missing temp file means the conversion or copy produced nothing; it is
                // reported as FileNotFoundException and handled by the catch.
                if (File.Exists(temp))
                {
                    // en-US parsing makes '.' the decimal point regardless of the machine's
                    // culture.
                    var ci = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                    if (Path.GetExtension(temp).ToLower() == ".mp3")
                    {
                        // mp3gain runs on the temp copy with its output captured; the code takes
                        // the tab-separated row whose first column equals the temp path and parses
                        // its third column.
                        args = string.Format(ARG_MP3GAIN, temp);
                        var proc2 = new BackgroundProcess(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "converters", "mp3gain.exe"), args);
                        string console = "";
                        using (var output = new MemoryStream())
                        {
                            proc2.Start(null, ProcessPriorityClass.Idle, null, output);
                            // The same buffer is read twice, once as text for the log and once
                            // line by line, so the position is reset before each read.
                            output.Position = 0;
                            console = Encoding.UTF8.GetString(output.ToArray());

                            Logging.LogInfo("MP3GAIN OUTPUT: " + console);

                            output.Position = 0;
                            using (var reader = new StreamReader(output))
                            {
                                var line = reader.ReadLine();
                                // Scanning stops at the first empty line or at the end of output;
                                // if no row matches, the InvalidDataException after the loop is
                                // raised with the console text.
                                while (!string.IsNullOrEmpty(line))
                                {
                                    var toks = line.Split('\t');
                                    if (toks.Length > 2 && toks[0] == temp)
                                    {
                                        if (float.TryParse(toks[2], System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, ci, out var val))
                                        {
                                            ret.FromTags = false;
                                            ret.Gain = val;
                                            // Both fields receive the same measured value, unlike
                                            // the tag path where track and album gains are kept
                                            // apart.
                                            ret.MaxVolume = val;
                                            ret.IsComplete = true;
                                            error = "";
                                            return ret;
                                        }
                                        else
                                        {
                                            // A matching row with a value that cannot be parsed
                                            // fails at once, without looking at later rows.
                                            throw new ArgumentException($"Failed to parse gain value: {toks[2]}");
                                        }
                                    }
                                    line = reader.ReadLine();
                                }
                            }
                        }
                        throw new InvalidDataException($"Gain not found in processed tags for '{file}'. Console: {console}");
                    }
                    else
                    {
                        // metaflac writes ReplayGain tags into the temp FLAC itself, and TagLib
                        // then reads them back; the process result is not checked, only whether
                        // the track gain tag is present.
                        args = string.Format(ARG_METAFLAC, temp);
                        var proc2 = new BackgroundProcess(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "converters", "metaflac.exe"), args);
                        proc2.Start(null, ProcessPriorityClass.Idle);
                        using (var f = TagLib.File.Create(temp, ReadStyle.None, null))
                        {
                            var val = f.Tag.ReplayGainTrack;
                            if (val.HasValue)
                            {
                                ret.FromTags = false;
                                ret.Gain = val.Value;
                                ret.MaxVolume = val.Value;
                                ret.IsComplete = true;
                            }
                            else
                            {
                                throw new InvalidDataException(string.Format("Gain not found in processed tags for '{0}'", file));
                            }
                        }
                    }
                }
                else
                {
                    throw new FileNotFoundException(string.Format("Failed to convert '{0}' file", file));
                }
                error = "";
                return ret;

            }
            catch (Exception ex)
            {
                // Only a stream-copy attempt is retried. The retry forces conversion, which keeps
                // codec at the FLAC default, so recursion is at most one level deep. This
                // attempt's temp file is deleted first because the retry creates its own.
                if (codec == "copy")
                {
                    if (!string.IsNullOrEmpty(temp))
                        FileUtils.Delete(temp);
                    var ret2=GetReplayGain(file, cueStart, cueDuration, true, out error);
                    // If the retry also fails it has already set error, but the message is
                    // overwritten below with this attempt's exception.
                    if (ret2 != null)
                    {
                        return ret2;
                    }
                }
                error = string.Format("Failed to get ReplayGain due to an error: {0}. File: {1}", ex.Message, file);
                Logging.LogError(error, ex);
                return null;
            }
            finally
            {
                // Deletion of the temp file is attempted on every exit, including after a tag hit
                // or a retry.
                if (!string.IsNullOrEmpty(temp))
                    FileUtils.Delete(temp);
            }
        }
    }
}
