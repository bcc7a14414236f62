CREATE TABLE preview_files(server_id INTEGER PRIMARY KEY, source_key TEXT, start REAL, path TEXT, run TEXT, state TEXT NOT NULL DEFAULT 'pending', size INTEGER, generated TEXT, error TEXT);
