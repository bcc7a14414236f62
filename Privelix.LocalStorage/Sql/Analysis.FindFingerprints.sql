SELECT a.version, a.input_json, a.size, a.ticks, a.signature_json, a.error, a.rejected_version,
    f.frames, f.reliability, coalesce(f.encoding, 0), a.strength
FROM analysis.track_analysis a LEFT JOIN analysis.fingerprints f ON f.key = a.key
WHERE a.key = $key AND a.deleted = 0;
