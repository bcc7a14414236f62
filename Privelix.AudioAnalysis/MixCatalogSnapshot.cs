namespace Privelix.AudioAnalysis;

/// <summary>One analysed library track as the mixer sees it.</summary>
public sealed record MixTrack(string Key, string Artist, string Album, string Genre, float[] Features)
{
    public string Title { get; init; } = "";
    public StyleCharacteristics? Style { get; init; }
}

/// <summary>The mixable catalog with per-feature deviations used to scale distances.</summary>
public sealed record MixCatalogSnapshot(MixTrack[] Tracks, IReadOnlyDictionary<string, MixTrack> ByKey, double[] Deviations)
{
    public static MixCatalogSnapshot Empty { get; } = new([], new Dictionary<string, MixTrack>(StringComparer.Ordinal),
        Enumerable.Repeat(0.05, AnalysisFormat.FeatureDimension).ToArray());
}
