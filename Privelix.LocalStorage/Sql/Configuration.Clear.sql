DELETE FROM settings;
UPDATE settings_meta SET value = lower(hex(randomblob(16))) WHERE key = 'epoch';
UPDATE settings_meta SET value = CAST(value AS INTEGER) + 1 WHERE key = 'revision';
