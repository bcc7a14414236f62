SELECT value FROM settings_meta WHERE key = $key;
