SELECT id FROM tracks WHERE key = $key;
