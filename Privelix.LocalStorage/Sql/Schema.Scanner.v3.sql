CREATE TABLE scan_work(scan_id INTEGER NOT NULL, track_id INTEGER NOT NULL, key TEXT, state TEXT NOT NULL, owner TEXT, lease_until INTEGER, error TEXT, PRIMARY KEY(scan_id, track_id));
