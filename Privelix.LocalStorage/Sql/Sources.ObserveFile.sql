INSERT INTO sources(path, key, size, modified_ticks, seen_scan) VALUES($path, $key, $size, $ticks, $scan)
ON CONFLICT(key) DO UPDATE SET path = excluded.path, size = excluded.size, modified_ticks = excluded.modified_ticks, seen_scan = excluded.seen_scan;
