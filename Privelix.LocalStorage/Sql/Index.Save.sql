UPDATE tracks SET index_state = $json WHERE key = $key;
