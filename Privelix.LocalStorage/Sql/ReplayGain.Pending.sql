UPDATE replaygain SET needs_sync = 1 WHERE track_id = @Id;
