UPDATE tracks SET deleted = 1, revision = revision + 1, mix_revision = (SELECT max(mix_revision) + 1 FROM tracks)
WHERE id IN (SELECT id FROM temp.folder_purge_tracks);
UPDATE analysis.track_analysis SET deleted = 1 WHERE key IN (SELECT key FROM tracks WHERE id IN (SELECT id FROM temp.folder_purge_tracks));
INSERT INTO sync_outbox(op, kind, track_id) SELECT lower(hex(randomblob(16))), 'delete', id FROM temp.folder_purge_tracks;
DELETE FROM folder_scanner.scan_work WHERE track_id IN (SELECT id FROM temp.folder_purge_tracks);
