UPDATE preview_work SET state = @State, error = @Error, next_ticks = @Next, owner = NULL, lease_until = NULL
WHERE track_id = @TrackId AND revision = @Revision AND owner = @Owner;
