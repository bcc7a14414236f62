SELECT cue_ticks FROM sources WHERE key = $key;
