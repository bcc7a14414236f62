DELETE FROM analysis.fingerprints WHERE key IN (SELECT key FROM analysis.track_analysis WHERE track_id = $id);
