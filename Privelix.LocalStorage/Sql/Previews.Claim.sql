UPDATE preview_work SET state = 'working', owner = @Owner, lease_until = @Deadline
WHERE track_id = (
    SELECT track_id FROM preview_work
    WHERE (state = 'pending' AND next_ticks <= @Now) OR (state = 'working' AND lease_until < @Now)
    ORDER BY next_ticks, track_id LIMIT 1)
RETURNING track_id AS TrackId, revision AS Revision, owner AS Owner;
