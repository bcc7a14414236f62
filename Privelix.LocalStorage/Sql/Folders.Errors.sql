SELECT id, path, message FROM scan_errors ORDER BY id;
