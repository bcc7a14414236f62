using System.Text.Json;
using Privelix.LocalStorage;

namespace LocalStorage.Tests;

public class LibraryJobs : Library
{
    const string Fingerprint = "mcafp1:00112233445566778899aabbccddeeff00112233445566778899aabbccddeeff";

    // What 023 AnalysisStore.Prepare writes for one analysed track.
    void Analyse(string path, string state = "ready")
    {
        string input = JsonSerializer.Serialize(new { LibraryPath = LocalDatabase.Key(path), SourcePath = path, StartSeconds = 0.0 });
        string signature = JsonSerializer.Serialize(new { Features = new float[192], SimilarityVersion = 5 });
        var record = new AnalysisRecord(1, input, 1000, 42, state == "ready" ? signature : null, state == "ready" ? null : "bad audio",
            state == "rejected" ? 1 : 0, [1, 0, 0, 0], [2, 0, 0, 0]) { Strength = AnalysisStrength.Strong };
        new AnalysisRepository(Store).Write(path, path, record, state, 5, Fingerprint);
    }

    [Fact]
    public void PreviewWorkerClaimsFinishesAndCountsProgress()
    {
        string first = SaveTrack("one"), second = SaveTrack("two");
        var previews = new PreviewRepository(MediaPath);
        previews.Observe([new PreviewTrack(901, first, 0)], "run1");
        Assert.True(previews.ReconcileMissing());

        var lease = previews.Claim();
        Assert.NotNull(lease);
        var work = previews.WorkTrack(lease.TrackId);
        Assert.Equal(901, work!.ServerId);
        Assert.Contains("\"one\"", work.Metadata);

        previews.Finish(lease, "ready");
        Assert.Equal(new PreviewCounts(2, 1), previews.Progress());
        Assert.Equal(1, previews.Status().Pending);

        // A track queued again while it is being generated keeps its new request: the old lease cannot finish it.
        var next = previews.Claim()!;
        previews.Enqueue([second]);
        previews.Finish(next, "ready");
        Assert.Equal(1, previews.Status().Pending);
        Assert.Equal(1, previews.Progress().Ready);
    }

    [Fact]
    public void ReplayGainIsSavedAndReadForTheSameSourceStamp()
    {
        SaveTrack("one");
        var replayGain = new ReplayGainRepository(MediaPath);
        var track = Assert.Single(replayGain.Tracks());
        Assert.Equal(1, replayGain.TotalTracks());
        Assert.Empty(replayGain.CompleteTrackIds());

        replayGain.Save(track, 1000, 42, "album", new ReplayGainValues(-6.5, -7.25, false, true));
        var read = replayGain.Read(track, 1000, 42, "album");
        Assert.Equal((-6.5, -7.25, false, true, true), (read!.AlbumGainDb, read.TrackGainDb, read.AlbumFromTags, read.TrackFromTags, read.NeedsServerSync));
        Assert.Null(replayGain.Read(track, 1001, 42, "album"));
        Assert.Contains(track.Id, replayGain.CompleteTrackIds());

        Assert.True(replayGain.HasPendingSync());
        replayGain.Synced(track.Id, read);
        Assert.False(replayGain.HasPendingSync());
        replayGain.BindServer(track.Id, 77);
        Assert.Equal(77, Assert.Single(replayGain.Tracks()).ServerId);
    }

    [Fact]
    public void AnalysisIsWrittenReadAndCounted()
    {
        string ready = SaveTrack("ready"), failed = SaveTrack("failed"), rejected = SaveTrack("rejected");
        SaveTrack("waiting");
        Analyse(ready);
        Analyse(failed, "failed");
        Analyse(rejected, "rejected");
        var analysis = new AnalysisRepository(Store);

        var found = Assert.Single(analysis.Read(true, ready));
        Assert.Equal((1, 1000L, 42L, AnalysisStrength.Strong), (found.Version, found.Length, found.WriteTicks, found.Strength));
        Assert.Equal(new byte[] { 1, 0, 0, 0 }, found.Frames);
        Assert.Equal(3, analysis.Read(false).Count());
        Assert.Equal(new AnalysisStatistics(4, 1, 1, 1), analysis.Counts(1, 5));
        Assert.Equal(0, analysis.Counts(1, 6).Ready);

        var row = analysis.CheckBatch(analysis.CheckSources()).Single(r => r.SourcePath == ready);
        Assert.Equal((1, 4L, 4L), (row.Version, row.FrameBytes, row.ReliabilityBytes));

        // A changed segment start makes the saved analysis stale.
        Store.Save(ready, ready, "{\"Name\":\"moved\"}", "{}", 30, 170, null);
        Assert.Equal(0, analysis.Counts(1, 5).Ready);
    }

    [Fact]
    public void LibraryStatusCountsTracksByAnalysisState()
    {
        string ready = SaveTrack("ready"), failed = SaveTrack("failed");
        SaveTrack("waiting");
        Analyse(ready);
        Analyse(failed, "failed");
        var status = new LibraryStatusRepository(Store).Read(1, 5);
        Assert.Equal((3, 1, 0, 0, 1, 1), (status.Total, status.Ready, status.Excluded, status.Rejected, status.Failed, status.Remaining));
        Assert.Equal(new LibraryStatistics(3, 0), new LibraryStatisticsRepository(Store).Read());
    }

    [Fact]
    public void SyncOutboxCapturesTrackMetadataUntilDelivered()
    {
        string kept = SaveTrack("kept");
        string removed = SaveTrack("removed");
        var outbox = new SyncOutboxRepository(Store);
        Assert.True(outbox.HasPendingChanges());

        var delta = outbox.Capture(false);
        Assert.False(delta.Full);
        Assert.Equal(["kept", "removed"], delta.Metadata.Select(m => JsonDocument.Parse(m).RootElement.GetProperty("Name").GetString()));
        outbox.Delivered(delta.BatchId, delta.Full);
        Assert.False(outbox.HasPendingChanges());
        Assert.Empty(outbox.Capture(false).Metadata);

        // A delete can only be sent as a full export of the remaining tracks.
        Store.Delete(removed);
        var full = outbox.Capture(false);
        Assert.True(full.Full);
        Assert.Equal(kept, JsonDocument.Parse(Assert.Single(full.Metadata)).RootElement.GetProperty("FilePath").GetString());
        outbox.Delivered(full.BatchId, full.Full);
        Assert.False(Store.HasUnacknowledgedChanges());
    }

    [Fact]
    public void AnalysisExportCarriesTheLocalFingerprintUntilDelivered()
    {
        string track = SaveTrack("analysed");
        Analyse(track);
        var outbox = new SyncOutboxRepository(Store);

        var export = outbox.CaptureAnalysis(false, 1, 5, 192);
        Assert.True(export.Analysis);
        var json = JsonDocument.Parse(Assert.Single(export.Metadata)).RootElement;
        Assert.Equal((Fingerprint, "analysed"), (json.GetProperty("HomeDJPrint").GetString(), json.GetProperty("Name").GetString()));
        outbox.AnalysisDelivered(export.BatchId, export.Full);

        // After a full metadata upload every analysis is sent again, as one full analysis export.
        var metadata = outbox.Capture(true);
        outbox.Delivered(metadata.BatchId, metadata.Full);
        var again = outbox.CaptureAnalysis(false, 1, 5, 192);
        Assert.True(again.Full);
        Assert.Single(again.Metadata);
    }

    [Fact]
    public void ArtworkSourcesListFilesWithTheirSavedArtwork()
    {
        string source = SaveTrack("covered", artwork: "[{\"Path\":\"Artwork/ab.jpg\",\"MimeType\":\"image/jpeg\",\"Description\":\"\",\"PictureType\":\"FrontCover\",\"Bytes\":10}]");
        SaveTrack("plain");
        var artwork = new ArtworkReferenceRepository(MediaPath);
        var sources = artwork.Sources(0);
        Assert.Equal(2, sources.Length);
        Assert.Equal(source, sources[0].SourcePath);
        Assert.Equal("Artwork/ab.jpg", JsonDocument.Parse(sources[0].ArtworkJson!).RootElement[0].GetProperty("Path").GetString());
        Assert.Null(sources[1].ArtworkJson);
        Assert.Empty(artwork.Sources(sources[1].FileId));
    }
}
