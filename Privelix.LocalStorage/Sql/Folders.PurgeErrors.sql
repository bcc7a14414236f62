DELETE FROM scan_errors WHERE id IN (SELECT value FROM json_each($ids));
