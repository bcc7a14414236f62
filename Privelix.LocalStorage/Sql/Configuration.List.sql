SELECT key, value, is_protected FROM settings ORDER BY key;
