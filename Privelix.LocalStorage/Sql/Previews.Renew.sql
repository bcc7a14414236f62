UPDATE preview_work SET lease_until = @Deadline
WHERE track_id = @TrackId AND revision = @Revision AND owner = @Owner AND state = 'working';
