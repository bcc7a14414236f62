SELECT t.id,
    CASE WHEN t.deleted = 0 AND a.state = 'ready' AND a.version = $version AND a.similarity = $similarity THEN t.key END,
    coalesce(t.metadata, a.input_json),
    json_extract(a.signature_json, '$.Features'),
    a.strength,
    json_extract(a.signature_json, '$.Music.Style')
FROM main.tracks t
LEFT JOIN analysis.track_analysis a ON a.key = t.key AND a.deleted = 0
WHERE t.mix_revision > $revision
ORDER BY t.id;
