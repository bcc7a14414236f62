SELECT count(*) AS Total,
    count(CASE WHEN state = 'pending' THEN 1 END) AS Pending,
    count(CASE WHEN state = 'working' AND lease_until >= @Now THEN 1 END) AS Running,
    count(CASE WHEN state = 'ready' THEN 1 END) AS Ready,
    count(CASE WHEN state = 'failed' THEN 1 END) AS Failed
FROM preview_work w JOIN tracks t ON t.id = w.track_id AND t.deleted = 0;
