DELETE FROM settings WHERE key IN ('media/fullscan', 'media/scanmode');
UPDATE settings_meta SET value = CAST(value AS INTEGER) + 1 WHERE key = 'revision' AND changes() > 0;
