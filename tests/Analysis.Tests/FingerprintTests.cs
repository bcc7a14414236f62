/*
 * Runs the fingerprint program as a separate process in each of its modes and checks what it
 * writes. The --json mode writes a signature file, plain mode writes the fingerprint text,
 * --compare prints a similarity, --index stores the analysis in a media index database and prints
 * the fingerprint, --match looks a signature up there, and --mix lists keys nearest a seed.
 * Failures are told apart by exit code: 2 for bad arguments and 1 for audio that cannot be used.
 * The mix test fills the database in-process through AnalysisEngine and then queries it through
 * the program.
 */
using System.Globalization;
using System.Text.Json;
using Privelix.AudioAnalysis;

namespace Analysis.Tests;

public class FingerprintTests
{
    const string Fingerprint = "Syvolio.HomeDJ.Fingerprint";

    [Fact]
    public void AnalyseModeWritesSignaturesThatCompareSeparatesBySpectrum()
    {
        using var temp = new TempFolder();
        string tone = Audio.Make(temp.Path, "tone", Audio.Tones, "A", "Rock");
        string noise = Audio.Make(temp.Path, "noise", Audio.Brown, "B", "Jazz");
        string toneJson = Path.Combine(temp.Path, "out", "tone.json"), noiseJson = Path.Combine(temp.Path, "out", "noise.json");

        Assert.Equal(0, Audio.Program(Fingerprint, "--json", tone, toneJson).Code);
        // With the extra arguments 40, 00:00:02 and 00:00:35, the test expects about 35 analysed
        // seconds rather than the 40 the whole file gives.
        Assert.Equal(0, Audio.Program(Fingerprint, "--json", noise, noiseJson, "40", "00:00:02", "00:00:35").Code);
        Assert.Equal(0, Audio.Program(Fingerprint, tone, Path.Combine(temp.Path, "tone.txt")).Code);

        var whole = JsonSerializer.Deserialize<AudioSignature>(File.ReadAllText(toneJson))!;
        var segment = JsonSerializer.Deserialize<AudioSignature>(File.ReadAllText(noiseJson))!;
        Assert.InRange(whole.AnalyzedSeconds, 39.5, 40.5);
        Assert.InRange(segment.AnalyzedSeconds, 34.5, 35.5);
        Assert.Equal(whole.Fingerprint, File.ReadAllText(Path.Combine(temp.Path, "tone.txt")));
        // A signature compared with itself prints exactly 1.000000.
        Assert.Equal("1.000000", Audio.Program(Fingerprint, "--compare", toneJson, toneJson).Output.Trim());
        // The output is parsed with the invariant culture, so a dot separates the decimals. The
        // tone against brown noise must score below 0.8.
        Assert.True(double.Parse(Audio.Program(Fingerprint, "--compare", toneJson, noiseJson).Output, CultureInfo.InvariantCulture) < .8);
    }

    [Fact]
    public void BadArgumentsAndUndecodableAudioFail()
    {
        using var temp = new TempFolder();
        // --json without its paths gives exit code 2 and a usage text that also shows the --index
        // form.
        var usage = Audio.Program(Fingerprint, "--json");
        Assert.Equal(2, usage.Code);
        Assert.Contains("--index media-index.db", usage.Output);
        string broken = Path.Combine(temp.Path, "broken.flac");
        File.WriteAllText(broken, "not audio");
        Assert.Equal(1, Audio.Program(Fingerprint, broken, Path.Combine(temp.Path, "x.txt"), "40").Code);
        // A 10-second tone is below the 30-second minimum named in the error message.
        string shortTone = Audio.Make(temp.Path, "short", Audio.Tones, "A", "Rock", 10);
        var tooShort = Audio.Program(Fingerprint, shortTone, Path.Combine(temp.Path, "y.txt"));
        Assert.Equal(1, tooShort.Code);
        Assert.Contains("between 30 seconds and 45 minutes", tooShort.Output);
    }

    [Fact]
    public void IndexWritesTheAnalysisThatMatchReads()
    {
        using var temp = new TempFolder();
        string db = Path.Combine(temp.Path, "Databases", "media-index.db");
        string tone = Audio.Make(temp.Path, "tone", Audio.Tones, "A", "Rock");
        string noise = Audio.Make(temp.Path, "noise", Audio.Pink, "B", "Jazz");
        // The stored path is an .mp3 under library, not the FLAC that is actually decoded: the
        // index records this library path.
        string toneLibrary = Path.Combine(temp.Path, "library", "A", "tone.mp3");
        var indexed = Audio.Program(Fingerprint, "--index", db, tone, toneLibrary);
        Assert.Equal(0, indexed.Code);
        Assert.Equal(0, Audio.Program(Fingerprint, "--index", db, noise, Path.Combine(temp.Path, "library", "B", "noise.mp3")).Code);
        string toneJson = Path.Combine(temp.Path, "tone.json");
        Assert.Equal(0, Audio.Program(Fingerprint, "--json", tone, toneJson).Code);
        // --index prints the same fingerprint that --json writes for the same audio.
        Assert.Equal(JsonSerializer.Deserialize<AudioSignature>(File.ReadAllText(toneJson))!.Fingerprint, indexed.Output.Trim());

        var matched = Audio.Program(Fingerprint, "--match", db, toneJson);
        Assert.Equal(0, matched.Code);
        var matches = JsonSerializer.Deserialize<RecordingMatch[]>(matched.Output)!;
        // Exactly one match comes back, and it carries the LibraryKey of the library path.
        Assert.Equal(AnalysisFormat.LibraryKey(toneLibrary), Assert.Single(matches).LibraryPath);
    }
}

public class FingerprintMixTests
{
    // CLAP runs only on Windows with its model installed; this fixed scorer gives the full-strength analysis its semantic part.
    sealed class FixedSemantics : IMusicSemanticAnalyzer
    {
        /// <summary>
        /// Returns 44 labels (16 base, 4 voice, 24 lead) scored 0.6 at indices 1, 17 and 21 and
        /// 0.02 elsewhere, plus a 512-value embedding that is 1 only on its first axis. Every track
        /// therefore gets the same semantic part, and only the audio sets them apart.
        /// </summary>
        public SemanticScores Analyze(float[] mono48000, CancellationToken cancellation) =>
            new("fixed", Enumerable.Range(0, 44).Select(i => (i < 16 ? "base:" : i < 20 ? "voice:" : "lead:") + i).ToArray(),
                Enumerable.Range(0, 44).Select(i => i is 1 or 17 or 21 ? .6f : .02f).ToArray())
            { Embedding = Enumerable.Range(0, 512).Select(i => i == 0 ? 1f : 0f).ToArray() };
    }

    [Fact]
    public void MixReturnsKeysOfAnalysedTracksNearestTheSeedFirst()
    {
        using var temp = new TempFolder();
        string db = Path.Combine(temp.Path, "Databases", "media-index.db");
        var engine = new AnalysisEngine(db) { Strength = Privelix.LocalStorage.AnalysisStrength.Strong, SemanticAnalyzer = new FixedSemantics() };
        string[] library = new[] { Audio.Pink, Audio.Brown, Audio.White, Audio.Tones }.Select((source, i) =>
        {
            string audio = Audio.Make(temp.Path, "song" + i, source, "Artist" + i, "Rock");
            string path = Path.Combine(temp.Path, "library", "Artist" + i, "song" + i + ".mp3");
            engine.Analyze(new TrackInput(path, audio, "Artist" + i, "Album" + i, "song" + i, "Rock", 2020, 40));
            return path;
        }).ToArray();

        // Asks for 3 keys seeded by the first track. The seed must come first, and every key must
        // belong to the analysed library.
        var mixed = Audio.Program("Syvolio.HomeDJ.Fingerprint", "--mix", db, library[0], "3");
        Assert.Equal(0, mixed.Code);
        var keys = JsonSerializer.Deserialize<string[]>(mixed.Output)!;
        Assert.Equal(3, keys.Length);
        Assert.Equal(AnalysisFormat.LibraryKey(library[0]), keys[0]);
        Assert.Subset(library.Select(AnalysisFormat.LibraryKey).ToHashSet(), keys.ToHashSet());
    }
}
