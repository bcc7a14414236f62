INSERT INTO tracks(key, file_id) VALUES($key, $file)
ON CONFLICT(key) DO UPDATE SET file_id = excluded.file_id;
