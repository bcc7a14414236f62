CREATE TABLE sync_outbox(op TEXT PRIMARY KEY, kind TEXT NOT NULL, track_id INTEGER NOT NULL, batch TEXT, delivered_ticks INTEGER);
