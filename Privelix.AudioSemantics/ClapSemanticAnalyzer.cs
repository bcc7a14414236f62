/*
 * Turns mono 48 kHz audio into per-label semantic probabilities and a unit-length embedding, using
 * a CLAP audio model run through ONNX Runtime. On first use the lazy model hashes the ONNX file,
 * loads and checks the prompt vectors, and opens one single-threaded session that all calls share.
 * Analyze builds the spectrogram with ClapSpectrogram and runs the session. It then scores the
 * embedding against every prompt vector by scaled cosine similarity and applies a softmax within
 * each prompt group.
 */
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using Privelix.AudioAnalysis;

namespace Privelix.AudioSemantics;

public sealed class ClapSemanticAnalyzer : IMusicSemanticAnalyzer
{
	sealed record Label(string Group, string Name, string Prompt, float[] Vector);
	sealed record Prompts(string Model, string Revision, Label[] Labels);
	sealed record Model(InferenceSession Session, Prompts Prompts);
	/// <summary>
	/// Load runs once, on the first Analyze. With the default Lazy thread-safety mode, an exception
	/// thrown by Load is cached and rethrown on every later access.
	/// </summary>
	static readonly Lazy<Model> model = new(Load);

	static Model Load()
	{
		NativeOnnxRuntime.EnsureLoaded();
		var modelDirectory = Path.Combine(AppContext.BaseDirectory, "Models", "CLAP");
		var path = Path.Combine(modelDirectory, "audio_model.onnx");
		using (var stream = File.OpenRead(path))
		{
			var hash = Convert.ToHexString(SHA256.HashData(stream));
			if (!hash.Equals("A1C2B43C44F71E0FA841A4B86700886C199BF87699EA45632C4D831BC6C88957", StringComparison.Ordinal))
				throw new InvalidDataException("The installed CLAP audio model failed integrity validation.");
		}
		var prompts = JsonSerializer.Deserialize<Prompts>(File.ReadAllText(Path.Combine(modelDirectory, "prompts.json")))!;
		// Label order matters: from BaseSemanticCount on there must be VoiceCount voice labels,
		// then only lead labels. Every vector must hold EmbeddingCount finite values so the dot
		// products in Analyze line up.
		if (prompts.Labels.Length != StyleAnalysis.SemanticCount || prompts.Labels.Any(p => p.Vector.Length != StyleAnalysis.EmbeddingCount || !p.Vector.All(float.IsFinite))
			|| prompts.Labels.Skip(StyleAnalysis.BaseSemanticCount).Take(StyleAnalysis.VoiceCount).Any(p => p.Group != "voice") || prompts.Labels.Skip(StyleAnalysis.BaseSemanticCount + StyleAnalysis.VoiceCount).Any(p => p.Group != "lead"))
			throw new InvalidDataException("Invalid semantic prompt vectors.");
		using var options = new SessionOptions { IntraOpNumThreads = 1, InterOpNumThreads = 1, GraphOptimizationLevel = GraphOptimizationLevel.ORT_ENABLE_ALL };
		return new(new InferenceSession(path, options), prompts);
	}

	public SemanticScores Analyze(float[] mono48000, CancellationToken cancellation)
	{
		cancellation.ThrowIfCancellationRequested();
		var loaded = model.Value;
		var spectrogram = ClapSpectrogram.Create(mono48000, cancellation);
		var inputs = new List<NamedOnnxValue> {
			NamedOnnxValue.CreateFromTensor("input_features", new DenseTensor<float>(spectrogram, [1, 1, 1_001, 64]))
		};
		if (loaded.Session.InputMetadata.ContainsKey("is_longer"))
			inputs.Add(NamedOnnxValue.CreateFromTensor("is_longer", new DenseTensor<bool>(new bool[1], [1, 1])));
		using var run = new RunOptions();
		// The registration is declared after run so it is disposed first, and the callback can
		// then no longer set Terminate on a disposed RunOptions.
		using var registration = cancellation.Register(() => run.Terminate = true);
		IDisposableReadOnlyCollection<DisposableNamedOnnxValue> results;
		try
		{
			results = loaded.Session.Run(inputs, loaded.Session.OutputNames, run);
		}
		catch (OnnxRuntimeException) when (cancellation.IsCancellationRequested)
		{
			throw new OperationCanceledException(cancellation);
		}
		using IDisposableReadOnlyCollection<DisposableNamedOnnxValue> outputs = results;
		// Run can finish before it notices Terminate, so cancellation is checked again before the
		// outputs are used.
		cancellation.ThrowIfCancellationRequested();
		var embedding = outputs.First(o => o.Name == "audio_embeds").AsTensor<float>().ToArray();
		var deliveredMagnitude = Math.Sqrt(embedding.Sum(f => (double)f * f));
		// The magnitude floor also guards the division below that makes the returned embedding
		// unit length.
		if (embedding.Length != StyleAnalysis.EmbeddingCount || !double.IsFinite(deliveredMagnitude) || deliveredMagnitude < 1e-12 || embedding.Any(f => !float.IsFinite(f)))
			throw new InvalidDataException("Invalid CLAP audio embedding.");
		var scores = new float[StyleAnalysis.SemanticCount];
		for (var label = 0; label < scores.Length; label++)
		{
			var dot = 0.0;
			var promptMagnitudeSquared = 0.0;
			for (var i = 0; i < embedding.Length; i++)
			{
				dot += embedding[i] * loaded.Prompts.Labels[label].Vector[i];
				promptMagnitudeSquared += (double)loaded.Prompts.Labels[label].Vector[i] * loaded.Prompts.Labels[label].Vector[i];
			}
			// CLAP training scores audio and text after L2 normalisation: (A/|A|)·(T/|T|) × 100.
			scores[label] = (float)(dot / Math.Max(1e-20, deliveredMagnitude * Math.Sqrt(promptMagnitudeSquared)) * 100);
		}
		// Apply the softmax within each prompt group so the groups are scored independently of each other.
		foreach (var group in Enumerable.Range(0, scores.Length).GroupBy(i => loaded.Prompts.Labels[i].Group))
		{
			// Subtracting the group maximum keeps Exp from overflowing. For example, scores 30 and
			// 28 become exp(0)=1 and exp(-2)≈0.135, which gives probabilities of about 0.881 and
			// 0.119.
			double max = group.Max(i => scores[i]);
			var normalizer = group.Sum(i => Math.Exp(scores[i] - max));
			foreach (var i in group) scores[i] = (float)(Math.Exp(scores[i] - max) / normalizer);
		}
		for (var i = 0; i < embedding.Length; i++) embedding[i] /= (float)deliveredMagnitude;
		// Labels are emitted as group:name in prompt order, so each name shares its index with its
		// score.
		return new($"{loaded.Prompts.Model}@{loaded.Prompts.Revision}", loaded.Prompts.Labels.Select(p => $"{p.Group}:{p.Name}").ToArray(), scores) { Embedding = embedding };
	}
}
