SELECT t.id AS Id, t.key AS Path, s.path AS SourcePath
FROM tracks t JOIN sources s ON s.id = t.file_id
WHERE t.key = @Key AND t.deleted = 0;
