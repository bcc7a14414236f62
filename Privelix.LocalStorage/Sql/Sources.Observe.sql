INSERT INTO sources(path, key, seen_scan) VALUES($path, $key, $scan)
ON CONFLICT(key) DO UPDATE SET path = excluded.path, seen_scan = excluded.seen_scan;
