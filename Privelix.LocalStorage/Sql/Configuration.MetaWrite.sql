INSERT INTO settings_meta(key, value) VALUES($key, $value)
ON CONFLICT(key) DO UPDATE SET value = excluded.value;
