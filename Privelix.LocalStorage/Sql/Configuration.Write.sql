INSERT INTO settings(key, value, is_protected) VALUES($key, $value, $protected)
ON CONFLICT(key) DO UPDATE SET value = excluded.value, is_protected = excluded.is_protected;
UPDATE settings_meta SET value = CAST(value AS INTEGER) + 1 WHERE key = 'revision';
