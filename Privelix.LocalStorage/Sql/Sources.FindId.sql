SELECT id FROM sources WHERE key = $key;
