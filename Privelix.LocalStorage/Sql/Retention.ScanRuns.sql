DELETE FROM scan_runs WHERE id IN (
    SELECT id FROM scan_runs WHERE state <> 'running' AND ended_ticks < $cutoff
      AND NOT EXISTS(SELECT 1 FROM scan_work w WHERE w.scan_id = scan_runs.id)
    LIMIT $limit);
