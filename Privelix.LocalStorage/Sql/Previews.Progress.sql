SELECT (SELECT count(*) FROM tracks WHERE deleted = 0 AND metadata IS NOT NULL) AS Total,
    (SELECT count(*) FROM preview_work w JOIN tracks t ON t.id = w.track_id AND t.deleted = 0 WHERE w.state = 'ready') AS Ready;
