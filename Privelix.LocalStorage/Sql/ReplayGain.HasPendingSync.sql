SELECT EXISTS(SELECT 1 FROM replaygain r JOIN tracks t ON t.id = r.track_id AND t.deleted = 0 WHERE r.needs_sync <> 0);
