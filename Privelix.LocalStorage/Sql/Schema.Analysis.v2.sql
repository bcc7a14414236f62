CREATE TABLE analysis_outbox(key TEXT PRIMARY KEY, batch TEXT, delivered_ticks INTEGER);
