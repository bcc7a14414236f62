SELECT json_set(t.metadata, '$.HomeDJPrint', f.fingerprint)
FROM tracks t
JOIN analysis.track_analysis a ON a.key = t.key
JOIN analysis.fingerprints f ON f.key = t.key
WHERE t.deleted = 0 AND t.metadata IS NOT NULL AND a.deleted = 0 AND a.state = 'ready'
  AND a.version = $version AND a.similarity = $similarity
  AND json_array_length(a.signature_json, '$.Features') = $features
ORDER BY t.id;
