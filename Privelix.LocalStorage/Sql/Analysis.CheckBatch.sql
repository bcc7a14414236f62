SELECT t.id, t.key, coalesce(t.metadata, ''), t.tags, t.revision, s.path,
    a.version, a.input_json, a.size, a.ticks, a.signature_json, a.rejected_version,
    coalesce(length(f.frames), 0), coalesce(length(f.reliability), 0), coalesce(f.encoding, 0), a.strength
FROM sources s
JOIN tracks t ON t.file_id = s.id AND t.deleted = 0
LEFT JOIN analysis.track_analysis a ON a.key = t.key AND a.deleted = 0
LEFT JOIN analysis.fingerprints f ON f.key = t.key
WHERE s.key IN (SELECT value FROM json_each($sources))
ORDER BY t.id;
