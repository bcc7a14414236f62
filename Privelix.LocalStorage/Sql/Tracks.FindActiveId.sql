SELECT id FROM tracks WHERE key = $key AND deleted = 0;
