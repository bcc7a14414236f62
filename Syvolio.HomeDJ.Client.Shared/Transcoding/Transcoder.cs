/*
 * Builds and runs an ffmpeg command converting one audio file to mp3, ogg, flac, wav or headerless
 * PCM, to a file or to standard output. The constructor gathers source bitrate, bit depth and
 * sample rate, from tags for ordinary files or from a cue sheet for .iso images, whose chosen
 * track is first extracted into TEMP and used as input. GetProcess turns that state into ffmpeg
 * arguments, handing codec options to GetLameArgs or GetOggArgs, which cap quality by the source
 * bitrate. Run starts the process at a mapped priority and always ends with Close, which releases
 * the LocalSource and the extracted track.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Syvolio.HomeDJ.Client.UnEncrypted;
using Syvolio.HomeDJ;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ServiceModel.Exceptions;
using Privelix.LocalStorage;
using Enterprise;

using static Enterprise.Diagnostics.Logging;
using Syvolio.Privelix.RestClients;

namespace Syvolio.HomeDJ.Client.Shared.Transcoding
{
    public class Transcoder
    {

        /// <summary>
        /// Numeric order matters: the codec helpers keep the lower of the requested and the
        /// source-derived quality by comparing values, so Preview, far below every other member,
        /// always stays Preview.
        /// </summary>
        public enum OutQuality
        {
            ExtremeHD = 9,
            ExtremeHiRes = 8,
            Extreme24 = 7,
            Extreme=6,
            Highest=5,
            High=4,
            Good=3,
            Fair=2,
            FM=1,
            Lowest=0,
            Preview = -100
        }
        /// <summary>
        /// Chosen in the constructor from the output file's extension; any other extension leaves
        /// OutCodec at its default value, mp3.
        /// </summary>
        public enum OutputCodecs
        {
            mp3=0,
            ogg=1,
            flac = 2,
            wav = 3,
            raw = 4
        }
        /// <summary>
        /// The trailing separator lets GetProcess append the executable name by plain
        /// concatenation.
        /// </summary>
        private static string _convertersFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Converters") + Path.DirectorySeparatorChar;
        private const string ffmpeg = "ffmpeg.exe";

        public string InputFile { get; private set; }
        public string OutFile { get; private set; }
        public OutputCodecs OutCodec { get; private set; }
        public OutQuality Quality { get; private set; }
        public bool IsStereo { get; set; }
        /// <summary>
        /// In kbps and read by the codec helpers, so it must be set before GetProcess; 0 selects
        /// quality-level encoding, any other value a fixed bitrate lowered to a known smaller
        /// source bitrate.
        /// </summary>
        public int TargetBitrate { get; set; }
        /// <summary>
        /// Both are seconds, passed to ffmpeg as -ss and -t; when both are 0 the whole input is
        /// converted.
        /// </summary>
        public int CueStartPos { get; private set; }
        public int CueSeconds { get; private set; }

        /// <summary>
        /// Source bitrate in kbps; with the bit depth and sample rate below, which start at 16-bit
        /// and 44100 Hz, it is replaced in the constructor from the cue sheet or the tags.
        /// </summary>
        int _sourceBitrate;
        int _bps = 16;
        int _freq = 44100;
        /// <summary>
        /// Holds the extracted ISO track, deleted by Close.
        /// </summary>
        string FileToDeleteAfter = null;
        bool _isIso = false;
        /// <summary>
        /// gain is in dB; -2000 acts as a flag that, for ISO input, keeps cueSeconds and extracts
        /// at Idle priority, and like every value below -100 it becomes 0 dB. previewOffset is in
        /// seconds.
        /// </summary>
        public Transcoder(bool fpFFMpeg, string inFile, string outFile, bool stereo, OutQuality quality, int cueStart, int cueSeconds, int gain, int previewOffset = 25)
        {
            string ext = Path.GetExtension(inFile).ToLower();
            // For an ISO image, the cue sheet supplies the source format, the track containing
            // cueStart is found, only that track is extracted, and the extracted file becomes the
            // input.
            if (ext == ".iso")
            {
                _isIso = true;
                long fNameKey = 0;
                Crypto.GetFolderEncodedName(Path.GetDirectoryName(inFile), out fNameKey);

                CueSheet cue;
                // A cue sheet already stored in LibraryStore is reused; otherwise it is read from
                // the image and saved with a long obtained through SourceFile.Read, whose callback
                // returns the file's UTC last-write ticks.
                string isoCue = LibraryStore.Current.Cue(inFile);
                if (isoCue == null)
                {
                    cue = IsoExtractor.GetIsoCue(inFile, out int trackTotalCount);
                    LibraryStore.Current.SaveCue(inFile, cue.ToString(), SourceFile.Read<long>(inFile, StreamerSettings.GetCredential(Utilities.GetUNCShare(inFile)), () => new FileInfo(inFile).LastWriteTimeUtc.Ticks));
                }
                else
                    cue = IsoExtractor.ReadStoredCue(isoCue);
                // Tags are never read for ISO input, so these come only from the cue sheet.
                _sourceBitrate = cue.Bitrate;
                _bps = cue.BitsPerSecond;
                _freq = cue.SampleRate;

                // The track lookup uses the start minus previewOffset, clamped at 0: cueStart 30
                // with the default 25 looks up the track playing at 5 s.
                if (quality == OutQuality.Preview)
                {
                    cueStart -= previewOffset;
                }
                if (cueStart < 0) cueStart = 0;
                // A negative index means no track covers that time, which is reported as
                // NotFoundException.
                int reindex = cue.GetIndexByStartTime(TimeSpan.FromSeconds(cueStart));
                if (reindex < 0)
                    throw new NotFoundException("Unable to find track index in cue: " + cue + " for start time: " + cueStart);

                LogInfo("Found track index: " + reindex + " for ISO cue start: " + cueStart);
                //Since we extract only a single track, now the starting point is 0 for the new isotrack extracted file.
                cueStart = 0;
                // Without the -2000 flag the duration is cleared too, so with a start of 0 no
                // -ss/-t range is added and the whole extracted track is converted.
                if (gain != -2000)
                    cueSeconds = 0;

                // cueStart is 0 here, so a preview begins previewOffset seconds into the extracted
                // track, 25 s by default.
                if (quality == OutQuality.Preview && cueStart == 0) cueStart = previewOffset;

                // .flac and .mp3 outputs extract to a .dsf file, all others to .dff; the same flag
                // is passed to IsoExtractor.Extract.
                bool dsdPcm = false;
                string outExt = Path.GetExtension(outFile).ToLower();
                if (outExt == ".flac" || outExt == ".mp3") dsdPcm = true;

                // The name combines a hash of the image name with the track index, so each track
                // of each image maps to one TEMP file and an existing one is reused; the extractor
                // is given the 1-based track number.
                var iso = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine("TEMP", Crypto.HashToFileNameCI(Path.GetFileNameWithoutExtension(inFile)) + "_" + reindex + "_iso." + (dsdPcm ? "dsf" : "dff")));
                if (!File.Exists(iso)) //If we already extracted, don't repeat.
                    IsoExtractor.Extract(inFile, iso, (reindex + 1), dsdPcm, gain == -2000 ?  ProcessPriorityClass.Idle : ProcessPriorityClass.AboveNormal);
                // From here on the extracted file is the input and its extension feeds the DSD
                // checks below, though tags are skipped for ISO input.
                inFile = iso;
                ext = Path.GetExtension(inFile).ToLower(); FileToDeleteAfter = iso;
            }
            // Values below -100 dB, including the -2000 flag, mean no volume change.
            if (gain < -100) gain = 0;
            this.InputFile = inFile;
            this.OutFile = outFile;
            this.Quality = quality;
            this.CueStartPos = cueStart;
            this.CueSeconds = cueSeconds;
            this.IsStereo = stereo;
            LogWarn(string.Format("Transcoding {0} to {1}. Gain: {2} dB. File: {3}", ext, Path.GetExtension(outFile), gain, inFile));

            _replayGain = gain;
            // Ordinary files take their format from TagLib, opened with the credential for the
            // file's UNC share.
            if (_isIso == false)
            {
                Console.WriteLine("Transcoder: " + InputFile);
                using (TagLib.File tagFile = TagLib.File.Create(inFile, TagLib.ReadStyle.Average, StreamerSettings.GetCredential(Utilities.GetUNCShare(inFile))))
                {
                    _sourceBitrate = tagFile.Properties.AudioBitrate;
                    _bps = tagFile.Properties.BitsPerSample;
                    // A bit depth of 1 or a .dsf/.dff file counts as 24-bit, which lets hi-res
                    // flac output use the s32 sample format.
                    if (_bps == 1 || ext == ".dsf" || ext == ".dff") _bps = 24;
                    _freq = tagFile.Properties.AudioSampleRate;
                    LogInfo(string.Format("SOURCE FILE: RATE: {0}kHz / {1}bit. Bitrate: {2}", _freq, _bps, _sourceBitrate));

                    // A negative bitrate from the header resets all three values to CD audio.
                    if (_sourceBitrate < 0)
                    {
                        LogWarn("NEGATIVE BITRATE. ERROR IN HEADER. ASSUMING FILE AS: 16bit 44100Hz at 1400kbs");
                        _sourceBitrate = 1400;
                        _bps = 16;
                        _freq = 44100;
                    }

                    // For mp3 the header bitrate is replaced by an average from size and duration:
                    // 7,200,000 bytes over 180 s gives 7,200,000 × 8 / 180 / 1000 = 320 kbps.
                    if (Path.GetExtension(inFile).ToLower() == ".mp3")
                    {
                        if (tagFile.Properties.Duration.TotalSeconds > 0)
                        {
                            //gets filesize related bitrate, but bitrate might not be constant duration
                            long fileSize = SourceFile.Read<long>(inFile, StreamerSettings.GetCredential(Utilities.GetUNCShare(inFile)), () =>
                            {
                                return new FileInfo(inFile).Length;
                            });
                            _sourceBitrate = (int)(fileSize * 8 / tagFile.Properties.Duration.TotalSeconds / 1000);
                        }
                    }

                    // A start with no duration runs to the end: a 240 s file from 30 s gives
                    // CueSeconds 210; a zero duration from the tags cannot be resolved and throws.
                    if (CueStartPos > 0 && CueSeconds == 0)
                    {
                        int totalDurationSeconds = (int)tagFile.Properties.Duration.TotalSeconds;
                        if (totalDurationSeconds == 0)
                            throw new ArgumentException(string.Format("Unable to get total duration of the file: {0}", inFile));
                        this.CueSeconds = totalDurationSeconds - this.CueStartPos;
                    }
                }
            }
            
            // The extension is lowercased without its dot, so "stdout.flac" selects flac and, in
            // GetProcess, output to standard output.
            string defOutputCodec = Path.GetExtension(OutFile).Replace(".", String.Empty).ToLower();
            switch (defOutputCodec)
            {
                case "mp3":
                    this.OutCodec = OutputCodecs.mp3;
                    break;
                case "ogg":
                    this.OutCodec = OutputCodecs.ogg;
                    break;
                case "flac":
                    this.OutCodec = OutputCodecs.flac;
                    break;
                case "wav":
                    this.OutCodec = OutputCodecs.wav;
                    break;
                case "raw":
                    this.OutCodec = OutputCodecs.raw;
                    break;
            }
        }
        /// <summary>
        /// Gain in dB after the constructor's clamp, applied in GetProcess through ffmpeg's volume
        /// filter.
        /// </summary>
        private int _replayGain;
        /// <summary>
        /// Created on the first GetProcess call and kept until Close; InputFile is then replaced by
        /// its Path, so ffmpeg reads through it.
        /// </summary>
        LocalSource localSource = null;

        /// <summary>
        /// Builds the ffmpeg process for the caller to start, as Run does. Arguments go in this
        /// order: threads and input, metadata removal, range, volume, sample rate, channels, stream
        /// map, then codec options ending with the output target. An existing output file is
        /// deleted first unless the output is stdout.
        /// </summary>
        public BackgroundProcess GetProcess(bool useCmd)
        {
            if (localSource == null)
            {
                localSource = new LocalSource(InputFile);
                InputFile = localSource.Path;
            }

            if (Path.GetFileNameWithoutExtension(OutFile) != "stdout")
                FileUtils.Delete(OutFile);

            ProcessStartInfo info = new ProcessStartInfo();
            if (useCmd)
                info.FileName = string.Format("{0}{1}", _convertersFolder, ffmpeg);
            else
            {
                info.FileName = string.Format("{0}{1}", _convertersFolder, ffmpeg);
                info.Arguments = string.Empty;
            }

            // Previews run on one thread; otherwise the configured count, with 1 as the minimum.
            int threadsAvailable = (Quality == OutQuality.Preview) ? 1 : Math.Max(1,  StreamerSettings.Threads);

            // Thread options appear both before and after -i, so they apply to decoding and to
            // encoding.
            info.Arguments += string.Format(" -threads {0} -filter_threads {0} -loglevel error -i \"{1}\" -threads {0} ", threadsAvailable, InputFile); //https://stackoverflow.com/questions/51313435/ffmpeg-generate-mp3-preview-clips-in-reasonable-time


            info.Arguments += " -map_metadata -1 "; //don't copy any metadata
            // The range is added only when a start or duration is set.
            if (CueStartPos != 0 || CueSeconds != 0)
            {
                info.Arguments += string.Format(" -ss {0} -t {1}", CueStartPos, CueSeconds);
            }
            int gain = _replayGain;
            // The filter is always added, so a gain of 0 gives volume=0dB.
            info.Arguments += string.Format(" -af \"volume={0}dB\" ", gain);

            // Outside the flac branch this stays the source rate, and that is the value
            // GetLameArgs and GetOggArgs receive.
            int sampleRate = _freq;
            // For flac from a source of 24 bits or more, the source rate is halved until it is at
            // most the quality's target, then raised to at least 44100: 176400 Hz with
            // ExtremeHiRes (96000) becomes 88200, and 48000 Hz with Extreme (44100) becomes 24000,
            // raised to 44100. Qualities other than the four Extreme ones use the 44100 target.
            if (OutCodec == OutputCodecs.flac && _bps >= 24)
            {
                var target = 44100;
                switch (Quality)
                {
                    case OutQuality.Extreme:
                        target = 44100; break;
                    case OutQuality.ExtremeHiRes:
                        target = 96000; break;
                    case OutQuality.ExtremeHD:
                        target = 192000; break;
                    case OutQuality.Extreme24:
                        target = 48000; break;
                }

                LogInfo($"Target: {target}, Source: {_freq}");
                for (; sampleRate > target; sampleRate /= 2)
                {

                }

                if (sampleRate < 44100) sampleRate = 44100;
                if (sampleRate < _freq)
                    LogInfo($"NEW SAMPLING RATE REDUCED FROM {_freq / 1000}Khz to {sampleRate / 1000}Khz");


                LogInfo($"Setting rate to: {sampleRate}. Freq: {_bps}");
                info.Arguments += $" -ar {sampleRate}";
            }
            else
                info.Arguments += " -ar 44100";

            // Previews are mono, every other quality stereo.
            if (Quality == OutQuality.Preview)
                info.Arguments += " -ac 1 "; // All Previews should be Mono
            else
                info.Arguments += " -ac 2 ";

            //-map 0:a below is to avoid the problem of stream 0 is undefined error
            //https://stackoverflow.com/questions/71368633/transcoding-video-with-album-art-into-audio-only-file-throw-stream-0-2-option
            info.Arguments += " -map 0:a? ";

            // ffmpeg's -y (overwrite without asking) is added only for stdout; a file output was
            // already deleted above.
            if (Path.GetFileNameWithoutExtension(OutFile) == "stdout")
                info.Arguments += " -y ";
            switch (OutCodec)
            {
                case OutputCodecs.mp3:
                    {
                        info.Arguments += GetLameArgs(sampleRate);
                        break;
                    }
                case OutputCodecs.ogg:
                    {
                        info.Arguments += GetOggArgs(sampleRate);
                        break;
                    }
                // s32 is used only for the three hi-res qualities with a source of exactly 24
                // bits; everything else is written as 16-bit.
                case OutputCodecs.flac:
                    {
                        if (Quality == OutQuality.ExtremeHiRes || Quality == OutQuality.Extreme24 || Quality == OutQuality.ExtremeHD)
                        {
                            if (_bps == 24)
                            {
                                info.Arguments += " -sample_fmt s32";
                            }
                            else
                            {
                                info.Arguments += " -sample_fmt s16";
                            }
                        }
                        else
                        {
                            info.Arguments += " -sample_fmt s16";
                        }

                        
                        // For stdout the flac stream goes to "-", otherwise to the quoted output
                        // path.
                        if (Path.GetFileNameWithoutExtension(OutFile) == "stdout")
                            info.Arguments += " -acodec flac -f flac - ";
                        else
                            info.Arguments += string.Format(" -acodec flac -f flac \"{0}\"", OutFile);

                        break;
                    }
                // A file output lets ffmpeg take the wav format from the extension, while "-" has
                // none, so stdout needs -f wav.
                case OutputCodecs.wav:
                    {
                        if (Path.GetFileNameWithoutExtension(OutFile) == "stdout")
                            info.Arguments += " -f wav -";
                        else
                            info.Arguments += string.Format(" \"{0}\"", OutFile);
                        break;
                    }
                case OutputCodecs.raw:   // Raw PCM output with Headerless 16-bit signed little-endian, same as wav but no header
                    {
                        if (Path.GetFileNameWithoutExtension(OutFile) == "stdout")
                            info.Arguments += " -acodec pcm_s16le -f s16le -";
                        else
                            info.Arguments += string.Format(" -acodec pcm_s16le -f s16le \"{0}\"", OutFile);
                        break;
                    }
            }

            info.UseShellExecute = false;
            info.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            info.CreateNoWindow = true;
            info.ErrorDialog = false;
            info.RedirectStandardError = false;
            // Only stdout targets redirect standard output, which is where the encoded stream then
            // appears; all other streams stay unredirected.
            info.RedirectStandardOutput = Path.GetFileNameWithoutExtension(OutFile) == "stdout";
            info.WindowStyle = ProcessWindowStyle.Hidden;
            info.RedirectStandardInput = false;
            return new BackgroundProcess(info);
        }

        /// <summary>
        /// Builds the libvorbis options plus the output target. The requested quality is first
        /// capped by the source bitrate: a 192 kbps source maps to High, so a Highest request
        /// encodes at High while a Fair request stays Fair. With TargetBitrate 0 the quality picks
        /// an -aq level; otherwise {0} placeholders are filled with the bitrate in bits per second.
        /// </summary>
        private string GetOggArgs(int sampleRate)
        {
            OutQuality fixquality = Quality;
            // An unknown or zero source bitrate, or one above 320, leaves the requested quality; a
            // 96 kbps source at 44100 Hz maps to Fair, not FM.
            if (_sourceBitrate > 0)
            {
                if (_sourceBitrate <= 96 && sampleRate <= 32000)
                    fixquality = OutQuality.FM;
                else if (_sourceBitrate <= 128)
                    fixquality = OutQuality.Fair;
                else if (_sourceBitrate <= 160)
                    fixquality = OutQuality.Good;
                else if (_sourceBitrate <= 256)
                    fixquality = OutQuality.High;
                else if (_sourceBitrate <= 320)
                    fixquality = OutQuality.Highest;
            }

            // Keeps the lower of the two, so the source can only lower the requested quality.
            if (fixquality >= Quality)
                fixquality = Quality;

            string codec = "";

            string outFile = Path.GetFileNameWithoutExtension(OutFile) == "stdout" ? "-" : OutFile;

            if (TargetBitrate == 0)
            {
                if (Quality != OutQuality.Preview)
                {
                    switch (fixquality)
                    {
                        case OutQuality.Lowest:
                            codec = " -f ogg -codec:a libvorbis -aq 0 -cutoff 12500 -ar 22050";
                            break;
                        case OutQuality.Extreme:
                        case OutQuality.Extreme24:
                        case OutQuality.ExtremeHiRes:
                        case OutQuality.ExtremeHD:
                            codec = " -f ogg -codec:a libvorbis -aq 10 ";
                            break;
                        case OutQuality.Highest:
                            codec = " -f ogg -codec:a libvorbis -aq 8  ";
                            break;
                        case OutQuality.High:
                            codec = " -f ogg -codec:a libvorbis -aq 6  ";
                            break;
                        case OutQuality.Good:
                            codec = " -f ogg -codec:a libvorbis -aq 4 ";
                            break;
                        case OutQuality.Fair:
                            codec = " -f ogg -codec:a libvorbis -aq 2 -cutoff 19700 ";
                            break;
                        case OutQuality.FM:
                            codec = " -f ogg -codec:a libvorbis -aq 0 -cutoff 12500 -ar " + ((sampleRate < 32000) ? sampleRate : 32000);
                            break;
                        default:
                            codec = " -f ogg -codec:a libvorbis -aq 3";
                            break;
                    }
                }
                else
                {
                    // Previews use the lowest Vorbis level at 22050 Hz with an 8500 Hz cutoff,
                    // whatever the source.
                    codec = " -f ogg -codec:a libvorbis -aq 0 -cutoff 8500 -ar 22050";
                }
            }
            else
            {
                if (Quality != OutQuality.Preview)
                {
                    switch (fixquality)
                    {
                        case OutQuality.Lowest:
                            break;
                        case OutQuality.Fair:
                        case OutQuality.Good:
                        case OutQuality.High:
                        case OutQuality.Highest:
                        case OutQuality.Extreme:
                        case OutQuality.Extreme24:
                        case OutQuality.ExtremeHiRes:
                        case OutQuality.ExtremeHD:
                            codec = " -f ogg -codec:a libvorbis -ab {0} -minrate {0} -maxrate {0} ";
                            break;
                        case OutQuality.FM:
                            codec = " -f ogg -codec:a libvorbis -ab {0} -minrate {0} -maxrate {0} -ar " + ((sampleRate < 32000) ? sampleRate : 32000);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    codec = " -f ogg -codec:a libvorbis -ab {0} -minrate {0} -maxrate {0} -ar 22050";
                }
            }

            // The page duration is in microseconds, so each Ogg page covers at most 0.25 s.
            codec += " -page_duration 250000 ";
            
            // Sources below 44100 Hz get an explicit rate capped at 32000 unless a branch already
            // set one: 22050 Hz gives -ar 22050, 40000 Hz gives -ar 32000.
            if (sampleRate < 44100 && !codec.Contains("-ar"))
                codec += " -ar " + ((sampleRate < 32000) ? sampleRate : 32000);
            

            string args = string.Empty;
            if (TargetBitrate == 0)
            {
                args = codec;
            }
            else
            {
                // A known smaller source bitrate lowers the target: TargetBitrate 192 on a 128
                // kbps source puts 128000 into each {0}.
                int targetBitrate = TargetBitrate;
                if (_sourceBitrate > 0 && _sourceBitrate < targetBitrate)
                    targetBitrate = _sourceBitrate;
                args = string.Format(codec, targetBitrate * 1000);
            }
            LogWarn("OGG encoding command: " + args);

            // The output path is quoted, then a quoted "-" is unquoted so ffmpeg sees its
            // standard-output marker.
            args += " \"" + outFile + "\"";
            args = args.Replace("\"-\"", "-");

            return args;
        }

        private string GetOpusArgs(int sampleRate)
        {
            OutQuality fixquality = Quality;
            if (_sourceBitrate > 0)
            {
                if (_sourceBitrate <= 96 && sampleRate <= 32000)
                    fixquality = OutQuality.FM;
                else if (_sourceBitrate <= 128)
                    fixquality = OutQuality.Fair;
                else if (_sourceBitrate <= 160)
                    fixquality = OutQuality.Good;
                else if (_sourceBitrate <= 256)
                    fixquality = OutQuality.High;
                else if (_sourceBitrate <= 320)
                    fixquality = OutQuality.Highest;
            }

            if (fixquality >= Quality)
                fixquality = Quality;

            string codec = "";

            string outFile = Path.GetFileNameWithoutExtension(OutFile) == "stdout" ? "-" : OutFile;

            if (TargetBitrate == 0)
            {
                if (Quality != OutQuality.Preview)
                {
                    switch (fixquality)
                    {
                        case OutQuality.Lowest:
                            codec = " -f ogg -codec:a libvorbis -aq 0 -cutoff 12500 -ar 22050";
                            break;
                        case OutQuality.Extreme:
                        case OutQuality.Extreme24:
                        case OutQuality.ExtremeHiRes:
                        case OutQuality.ExtremeHD:
                            codec = " -f ogg -codec:a libvorbis -aq 10 ";
                            break;
                        case OutQuality.Highest:
                            codec = " -f ogg -codec:a libvorbis -aq 8  ";
                            break;
                        case OutQuality.High:
                            codec = " -f ogg -codec:a libvorbis -aq 6  ";
                            break;
                        case OutQuality.Good:
                            codec = " -f ogg -codec:a libvorbis -aq 4 ";
                            break;
                        case OutQuality.Fair:
                            codec = " -f ogg -codec:a libvorbis -aq 2 -cutoff 19700 ";
                            break;
                        case OutQuality.FM:
                            codec = " -f ogg -codec:a libvorbis -aq 0 -cutoff 12500 -ar " + ((sampleRate < 32000) ? sampleRate : 32000);
                            break;
                        default:
                            codec = " -f ogg -codec:a libvorbis -aq 3";
                            break;
                    }
                }
                else
                {
                    codec = " -f ogg -codec:a libvorbis -aq 0 -cutoff 8500 -ar 22050";
                }
            }
            else
            {
                if (Quality != OutQuality.Preview)
                {
                    switch (fixquality)
                    {
                        case OutQuality.Lowest:
                            break;
                        case OutQuality.Fair:
                        case OutQuality.Good:
                        case OutQuality.High:
                        case OutQuality.Highest:
                        case OutQuality.Extreme:
                        case OutQuality.Extreme24:
                        case OutQuality.ExtremeHiRes:
                        case OutQuality.ExtremeHD:
                            codec = " -f ogg -codec:a libvorbis -ab {0} -minrate {0} -maxrate {0} ";
                            break;
                        case OutQuality.FM:
                            codec = " -f ogg -codec:a libvorbis -ab {0} -minrate {0} -maxrate {0} -ar " + ((sampleRate < 32000) ? sampleRate : 32000);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    codec = " -f ogg -codec:a libvorbis -ab {0} -minrate {0} -maxrate {0} -ar 22050";
                }
            }

            codec += " -page_duration 250000 ";
            
            if (sampleRate < 44100 && !codec.Contains("-ar"))
                codec += " -ar " + ((sampleRate < 32000) ? sampleRate : 32000);
            

            string args = string.Empty;
            if (TargetBitrate == 0)
            {
                args = codec;
            }
            else
            {
                int targetBitrate = TargetBitrate;
                if (_sourceBitrate < targetBitrate)
                    targetBitrate = _sourceBitrate;
                args = string.Format(codec, targetBitrate * 1000);
            }
            LogWarn("OGG encoding command: " + args);

            args += " \"" + outFile + "\"";
            args = args.Replace("\"-\"", "-");

            return args;
        }

        /// <summary>
        /// Same source-bitrate cap as GetOggArgs; the parameter is the rate chosen in GetProcess.
        /// Quality mode names the mp3 format only for stdout, since a file name carries its
        /// extension, and fixed-bitrate mode always names it. In LAME a lower -aq means higher
        /// quality, 0 being best and 9 worst.
        /// </summary>
        private string GetLameArgs(int sourceSampleRate)
        {
            bool stdout = Path.GetFileNameWithoutExtension(OutFile) == "stdout";

            string output = stdout ? "-" : OutFile;
            
            string codec = "";
            string args = string.Empty;
          
            OutQuality fixquality = Quality;
            if (_sourceBitrate > 0)
            {
                if (_sourceBitrate <= 96 && sourceSampleRate <= 32000)
                    fixquality = OutQuality.FM;
                else if (_sourceBitrate <= 128)
                    fixquality = OutQuality.Fair;
                else if (_sourceBitrate <= 160)
                    fixquality = OutQuality.Good;
                else if (_sourceBitrate <= 256)
                    fixquality = OutQuality.High;
                else if (_sourceBitrate <= 320)
                    fixquality = OutQuality.Highest;
            }

            if (fixquality >= Quality)
                fixquality = Quality;

            if (TargetBitrate == 0)
            {
                if (stdout)
                    codec = " -f mp3 -codec:a libmp3lame ";
                else
                    codec = " -codec:a libmp3lame ";

                if (Quality != OutQuality.Preview)
                {
					switch (fixquality)
					{
						case OutQuality.Extreme:
						case OutQuality.Extreme24:
						case OutQuality.ExtremeHiRes:
						case OutQuality.ExtremeHD:
                            // The top tiers use the best level and turn off joint stereo.
                            codec += " -aq 0 -joint_stereo 0 ";
                            break;
						case OutQuality.Highest:
                            codec += " -aq  1 -joint_stereo 0 ";
							break;
						case OutQuality.High:
                            codec += " -aq 3 -joint_stereo 0 ";
							break;
						case OutQuality.Good:
                            codec += " -aq 5 -cutoff 19700 ";
							break;
						case OutQuality.Fair:
                            codec += " -aq 7 -cutoff 16700 ";
							break;
						case OutQuality.FM:
                            codec += " -aq 9 -cutoff 12500 ";
                            // FM keeps a source rate under 32000 and otherwise resamples to 32000.
                            if (sourceSampleRate < 32000)
                                codec += " -ar " + sourceSampleRate;
                            else
                                codec += " -ar " + 32000;
							break;
						case OutQuality.Lowest:
                            codec += " -aq 9 -cutoff 12500 -ar 22050";
							break;
						default:
                            codec += " -aq 5 -cutoff 19700 ";
                            break;
                    }
                }
                else
                {
                    // Previews are mono 22050 Hz at the lowest level, matching the -ac 1 that
                    // GetProcess adds.
                    codec += " -aq 9 -cutoff 8000 -ar 22050 -ac 1";
                }

                if (sourceSampleRate < 44100 && !codec.Contains("-ar"))
                    codec += " -ar " + ((sourceSampleRate < 32000) ? sourceSampleRate : 32000);

                // The output is always appended quoted; a stdout "-" is unquoted at the end.
                args = codec + " \"" + output + "\"";
            }
            else
            {
                codec = " -f mp3 -codec:a libmp3lame ";

                if (Quality != OutQuality.Preview)
                {
                    switch (fixquality)
                    {
                        case OutQuality.Highest:
                        case OutQuality.Extreme:
                        case OutQuality.Extreme24:
                        case OutQuality.ExtremeHiRes:
                        case OutQuality.ExtremeHD:
                            codec += " -ab {0}  -joint_stereo 0";
                            break;
                        case OutQuality.High:
                            codec += " -ab {0} -joint_stereo 0";
                            break;
                        case OutQuality.Good:
                            codec += " -ab {0} -cutoff 19700";
                            break;
                        case OutQuality.Fair:
                            codec += " -ab {0} -cutoff 16700";
                            break;
                        case OutQuality.FM:
                            codec += " -ab {0} -cutoff 12500 ";
                            if (sourceSampleRate < 32000)
                                codec += " -ar " + sourceSampleRate;
                            else
                                codec += " -ar " + 32000;
                            break;
                        case OutQuality.Lowest:
                            codec += " -ab {0} -cutoff 8500 -ar 22050";
                            break;
                        default:
                            codec += " -ab {0} -cutoff 19700";
                            break;
                    }
                }
                else
                {
                    // Fixed-bitrate mode has no preview settings, so a preview with a
                    // TargetBitrate fails here, inside GetProcess.
                    throw new NotSupportedException("Preview quality is not supported for CBR MP3");
                }

                if (sourceSampleRate < 44100 && !codec.Contains("-ar"))
                    codec += " -ar " + ((sourceSampleRate < 32000) ? sourceSampleRate : 32000);
                

                // As in GetOggArgs, a known smaller source bitrate replaces the target, so 320 on
                // a 256 kbps source gives -ab 256000.
                int targetBitrate = TargetBitrate;
                if (_sourceBitrate > 0 && _sourceBitrate < targetBitrate)
                    targetBitrate = _sourceBitrate;
                args = string.Format(codec, targetBitrate * 1000) + " \"" + output + "\"";
            }
            args = args.Replace("\"-\"", "-");
            return args;
        }

        public String ErrorMessage { get; set; }

        /// <summary>
        /// priority -1, 0 and 1 map to Idle, Normal and High, and any other value to Normal. A
        /// nonzero result from Start becomes TranscodingFailedException carrying the process's
        /// error text. Whatever happens, the process is disposed and Close runs, releasing the
        /// LocalSource and any extracted ISO track.
        /// </summary>
        public void Run(int priority, string ctlFile)
        {
            int res = -1;
            BackgroundProcess process = null;
            try
            {
                process = GetProcess(false);
                LogInfo(string.Format("Executing process {0} with parameters: '{1}'", process.StartInfo.FileName, process.StartInfo.Arguments));
                ProcessPriorityClass level = ProcessPriorityClass.Normal;
                switch(priority)
                {
                    case -1:
                        level = ProcessPriorityClass.Idle;
                        break;
                    case 0:
                        level = ProcessPriorityClass.Normal;
                        break;
                    case 1:
                        level = ProcessPriorityClass.High;
                        break;
                }
                res = process.Start(null, level);
                if (res != 0)
                    throw new TranscodingFailedException(string.Format("Failed to convert file '{0}'. Error code: {1}. Error: {2}", InputFile, res, process.ErrorText));
            }
            finally
            {
                process?.Dispose("Run ended");
                Close();
            }
        }

        /// <summary>
        /// Can be called more than once, since localSource is cleared after disposal.
        /// </summary>
        public void Close()
        {
            if (localSource != null)
            {
                localSource.Dispose();
                localSource = null;
            }

            // Deletion is limited to paths containing "\temp\" in any case, which the ISO
            // extraction path under TEMP matches.
            if (!string.IsNullOrWhiteSpace(FileToDeleteAfter) && FileToDeleteAfter.ToLower().Contains(@"\temp\"))
            {
                FileUtils.Delete(FileToDeleteAfter);
            }
        }

        private static string NormalizeMetadataValue(string value)
        {
            if (value == null)
                value = string.Empty;

            value = value.Replace("\"", "");
            value = value.Replace(@"\", "");
            return value;
        }
    }
}
