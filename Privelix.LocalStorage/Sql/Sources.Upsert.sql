INSERT INTO sources(path, key) VALUES($path, $key)
ON CONFLICT(key) DO UPDATE SET path = excluded.path;
