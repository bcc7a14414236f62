SELECT s.id, s.path,
    (SELECT json_extract(t.details_json, '$.Artwork') FROM tracks t WHERE t.file_id = s.id AND t.deleted = 0 AND t.details_json IS NOT NULL ORDER BY t.id LIMIT 1)
FROM sources s
WHERE s.id > @After AND EXISTS(SELECT 1 FROM tracks t WHERE t.file_id = s.id AND t.deleted = 0)
ORDER BY s.id LIMIT 200;
