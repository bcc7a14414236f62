INSERT INTO analysis.analysis_outbox(key) SELECT key FROM analysis.track_analysis WHERE deleted = 0 AND state = 'ready'
ON CONFLICT(key) DO UPDATE SET batch = NULL, delivered_ticks = NULL;
