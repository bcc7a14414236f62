SELECT version, input_json, size, ticks, signature_json, error, rejected_version, strength
FROM analysis.track_analysis WHERE key = $key AND deleted = 0;
