CREATE TABLE scan_runs(id INTEGER PRIMARY KEY, mode TEXT NOT NULL, state TEXT NOT NULL, started_ticks INTEGER NOT NULL, ended_ticks INTEGER, pid INTEGER, process_started_ticks INTEGER, phase TEXT, total INTEGER, current INTEGER);
CREATE TABLE settings(key TEXT PRIMARY KEY, value TEXT);
