INSERT INTO preview_work(track_id) SELECT id FROM tracks WHERE key = @Key AND deleted = 0
ON CONFLICT(track_id) DO UPDATE SET state = 'pending', revision = revision + 1, next_ticks = 0, error = NULL;
