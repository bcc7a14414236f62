SELECT DISTINCT s.path FROM tracks t JOIN sources s ON s.id = t.file_id WHERE t.deleted = 0 ORDER BY s.path;
