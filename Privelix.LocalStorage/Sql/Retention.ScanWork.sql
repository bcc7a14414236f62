DELETE FROM scan_work WHERE rowid IN (
    SELECT w.rowid FROM scan_work w JOIN scan_runs r ON r.id = w.scan_id
    WHERE r.state <> 'running' AND r.ended_ticks < $cutoff LIMIT $limit);
