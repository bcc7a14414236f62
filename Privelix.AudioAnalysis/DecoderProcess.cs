/*
 * Wraps a System.Diagnostics.Process behind IDecoderProcess and forwards starting, the standard
 * streams, exit state and waiting. The start info given to the constructor decides which streams
 * are redirected and usable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Privelix.AudioAnalysis;

public sealed class DecoderProcess : IDecoderProcess, IDisposable
{
    private readonly Process process;

    public DecoderProcess(ProcessStartInfo start) { process = new Process { StartInfo = start }; }
    public bool Start() => process.Start();
    public StreamReader StandardOutput => process.StandardOutput;
    public StreamReader StandardError => process.StandardError;
    public StreamWriter StandardInput => process.StandardInput;
    public bool HasExited => process.HasExited;
    public int ExitCode => process.ExitCode;
    public Task WaitForExitAsync(CancellationToken cancellation) => process.WaitForExitAsync(cancellation);
    /// <summary>
    /// Passing true also ends every child process the decoder started.
    /// </summary>
    public void Kill() => process.Kill(true);
    public void Dispose() => process.Dispose();
}
