INSERT INTO analysis.analysis_outbox(key)
SELECT DISTINCT t.key FROM sync_outbox o JOIN tracks t ON t.id = o.track_id
JOIN analysis.track_analysis a ON a.key = t.key AND a.deleted = 0 AND a.state = 'ready'
WHERE o.batch = $batch
ON CONFLICT(key) DO UPDATE SET batch = NULL, delivered_ticks = NULL;
