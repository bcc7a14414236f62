using System.Threading;

namespace Privelix.AudioAnalysis;

/// <summary>Scores a mono 48 kHz audio window with semantic labels and an embedding.</summary>
public interface IMusicSemanticAnalyzer
{
    SemanticScores Analyze(float[] mono48000, CancellationToken cancellation);
}
