INSERT INTO analysis.fingerprints(key, fingerprint, frames, reliability, encoding)
SELECT key, $fingerprint, $frames, $reliability, 1 FROM analysis.track_analysis WHERE track_id = $id
ON CONFLICT(key) DO UPDATE SET fingerprint = excluded.fingerprint, frames = excluded.frames, reliability = excluded.reliability, encoding = excluded.encoding;
