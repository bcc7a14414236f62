using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Privelix.AudioAnalysis;

/// <summary>Small process abstraction used to keep decoding testable without invoking ffmpeg.</summary>
public interface IDecoderProcess : System.IDisposable
{
    bool Start();
    StreamReader StandardOutput { get; }
    StreamReader StandardError { get; }
    StreamWriter StandardInput { get; }
    bool HasExited { get; }
    int ExitCode { get; }
    Task WaitForExitAsync(CancellationToken cancellation);
    void Kill();
}
