UPDATE analysis.analysis_outbox SET delivered_ticks = $now WHERE batch = $batch AND delivered_ticks IS NULL;
