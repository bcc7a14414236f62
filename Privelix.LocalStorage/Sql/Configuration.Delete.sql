DELETE FROM settings WHERE key = $key;
UPDATE settings_meta SET value = CAST(value AS INTEGER) + 1 WHERE key = 'revision';
