SELECT version, input_json, size, ticks, signature_json, error, rejected_version, strength
FROM analysis.track_analysis WHERE deleted = 0 ORDER BY key;
