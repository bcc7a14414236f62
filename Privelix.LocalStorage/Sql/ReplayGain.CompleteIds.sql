SELECT r.track_id FROM replaygain r JOIN tracks t ON t.id = r.track_id AND t.deleted = 0;
