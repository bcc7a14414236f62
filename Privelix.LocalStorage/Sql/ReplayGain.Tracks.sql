SELECT t.id AS Id, t.key AS LibraryPath, s.path AS SourcePath, t.metadata AS Metadata,
    t.start AS Start, t.duration AS Duration, t.server_id AS ServerId
FROM tracks t JOIN sources s ON s.id = t.file_id
WHERE t.deleted = 0 AND t.metadata IS NOT NULL
ORDER BY t.id;
