SELECT id, path, json_array() FROM sources ORDER BY id;
