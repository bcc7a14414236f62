SELECT id AS Id, key AS Path, metadata AS Metadata, tags AS Tags, revision AS Revision
FROM tracks
WHERE deleted = 0 AND metadata IS NOT NULL
  AND (@PendingSyncOnly = 0 OR EXISTS(SELECT 1 FROM sync_outbox o WHERE o.track_id = tracks.id AND o.delivered_ticks IS NULL))
ORDER BY id;
