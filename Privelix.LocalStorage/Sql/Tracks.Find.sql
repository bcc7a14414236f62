SELECT id, key, metadata, tags, revision FROM tracks WHERE key = $key AND deleted = 0;
