/*
 * Command-line entry point that picks a mode from the first argument. --index reads a media file's
 * tags and prints its fingerprint, --mix and --match print engine results as JSON, and --compare
 * prints the similarity of two saved signatures. Otherwise it fingerprints a source file and
 * writes the fingerprint, or the full signature as JSON, to an output path. Exits 0 on success, 2
 * on bad usage and 1 on any thrown error.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Privelix.AudioAnalysis;
using TagLib;
using Syvolio.HomeDJ.Fingerprint;

namespace Syvolio.HomeDJ.Fingerprint;

internal static class Program
{
	private static int Main(string[] args)
	{
		try
		{
			if (args.Length >= 4 && args[0] == "--index")
			{
				string audio = Path.GetFullPath(args[2]), source = Path.GetFullPath(args[3]);
				using var file = TagLib.File.Create(audio);
				// Missing tags become empty strings and a missing title becomes the file name; the
				// last two zeros are the start and duration, in the same order used for the
				// default mode.
				var track = new TrackInput(source, audio, file.Tag.FirstPerformer ?? "", file.Tag.Album ?? "", file.Tag.Title ?? Path.GetFileNameWithoutExtension(audio), file.Tag.JoinedGenres ?? "", (int)file.Tag.Year, file.Properties.Duration.TotalSeconds, 0, 0);
				Console.WriteLine(new AnalysisEngine(args[1]).Analyze(track).Signature.Fingerprint);
				return 0;
			}
			if (args.Length >= 4 && args[0] == "--mix")
			{
				int count = int.Parse(args[3], CultureInfo.InvariantCulture);
				// The mix is seeded with a list holding only the full path from args[2].
				Console.WriteLine(JsonSerializer.Serialize(new AnalysisEngine(args[1]).Mix([Path.GetFullPath(args[2])], new MixOptions(count, 20)))); return 0;
			}
			if (args.Length == 3 && args[0] == "--match")
			{
				var probe = JsonSerializer.Deserialize<AudioSignature>(System.IO.File.ReadAllText(args[2])); Console.WriteLine(JsonSerializer.Serialize(new AnalysisEngine(args[1]).Match(probe!))); return 0;
			}
			if (args.Length == 3 && args[0] == "--compare")
			{
				var left = JsonSerializer.Deserialize<AudioSignature>(System.IO.File.ReadAllText(args[1]));
				var right = JsonSerializer.Deserialize<AudioSignature>(System.IO.File.ReadAllText(args[2]));
				// Only version-1 signatures are compared; a null result or any other version
				// throws, and the catch turns that into exit code 1.
				if (left is null || right is null || left.Version != 1 || right.Version != 1) throw new InvalidDataException("Unsupported fingerprint format.");
				// Six decimals in the invariant culture always print a period as the separator.
				Console.WriteLine(AcousticAnalyzer.FingerprintSimilarity(left, right).ToString("F6", CultureInfo.InvariantCulture));
				return 0;
			}
			// --json shifts the positional arguments by one, so "--json a.wav out.json 30" reads
			// the source from index 1, the output from 2 and the seconds from 3.
			bool json = args.Length > 0 && args[0] == "--json"; int offset = json ? 1 : 0;
			if (args.Length < offset + 2) { Console.Error.WriteLine("Usage: Fingerprint [--json] source output [seconds] [start] [duration], or --compare left.json right.json; --index media-index.db source libraryPath; --mix media-index.db seedPath count; --match media-index.db signature.json"); return 2; }
			string sourcePath = Path.GetFullPath(args[offset]), outputPath = Path.GetFullPath(args[offset + 1]);
			double seconds = args.Length > offset + 2 ? double.Parse(args[offset + 2], CultureInfo.InvariantCulture) : 0;
			// When seconds is missing or not positive, the duration from the tags is used instead;
			// an unsupported or corrupt file leaves seconds unchanged.
			if (seconds <= 0)
			{
				try { using var file = TagLib.File.Create(sourcePath); seconds = file.Properties.Duration.TotalSeconds; }
				catch (UnsupportedFormatException) { }
				catch (CorruptFileException) { }
			}
			// Takes TimeSpan text such as "00:01:30", which gives 90 seconds; an absent value
			// gives 0.
			double start = args.Length > offset + 3 ? TimeSpan.Parse(args[offset + 3], CultureInfo.InvariantCulture).TotalSeconds : 0;
			double duration = args.Length > offset + 4 ? TimeSpan.Parse(args[offset + 4], CultureInfo.InvariantCulture).TotalSeconds : 0;
			var input = new TrackInput(sourcePath, sourcePath, "", "", "", "", 0, seconds, start, duration);
			AudioSignature signature = new TrackAnalyzer(new FfmpegDecoder()).Analyze(input);
			Directory.CreateDirectory(Path.GetDirectoryName(outputPath)!);
			System.IO.File.WriteAllText(outputPath, json ? JsonSerializer.Serialize(signature) : signature.Fingerprint);
			return 0;
		}
		catch (Exception ex) { Console.Error.WriteLine(ex.Message); return 1; }
	}
}
