SELECT cue_text FROM sources WHERE key = $key;
