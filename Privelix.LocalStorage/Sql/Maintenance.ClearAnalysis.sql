DELETE FROM analysis.fingerprints;
DELETE FROM analysis.track_analysis;
DELETE FROM analysis.analysis_outbox;
INSERT INTO analysis.analysis_settings(key, value) VALUES('analysis_full_sync_pending', '1')
ON CONFLICT(key) DO UPDATE SET value = excluded.value;
UPDATE tracks SET mix_revision = (SELECT max(mix_revision) + 1 FROM tracks);
