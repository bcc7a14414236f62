SELECT t.key, s.path, t.index_state
FROM tracks t JOIN sources s ON s.id = t.file_id
WHERE t.deleted = 0;
