INSERT INTO analysis.analysis_outbox(key) SELECT key FROM tracks WHERE id = $id
ON CONFLICT(key) DO UPDATE SET batch = NULL, delivered_ticks = NULL;
