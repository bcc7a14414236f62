UPDATE analysis.analysis_outbox SET batch = $batch WHERE delivered_ticks IS NULL;
