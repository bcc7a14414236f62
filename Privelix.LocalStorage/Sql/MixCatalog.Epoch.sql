SELECT coalesce((SELECT value FROM main.settings WHERE key = 'catalog_identity'), '');
