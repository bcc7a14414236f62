SELECT value, is_protected FROM settings WHERE key = $key;
