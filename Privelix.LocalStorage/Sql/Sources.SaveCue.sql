INSERT INTO sources(path, key, cue_text, cue_ticks) VALUES($path, $key, $text, $ticks)
ON CONFLICT(key) DO UPDATE SET cue_text = excluded.cue_text, cue_ticks = excluded.cue_ticks;
