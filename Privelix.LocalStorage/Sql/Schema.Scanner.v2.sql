CREATE TABLE scan_errors(id INTEGER PRIMARY KEY, scan_id INTEGER, path TEXT NOT NULL, message TEXT NOT NULL, category TEXT NOT NULL, created_ticks INTEGER NOT NULL);
