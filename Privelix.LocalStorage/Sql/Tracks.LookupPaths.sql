SELECT key FROM tracks WHERE deleted = 0 ORDER BY key;
