DELETE FROM scan_errors WHERE id IN (SELECT id FROM scan_errors WHERE created_ticks < $cutoff LIMIT $limit);
