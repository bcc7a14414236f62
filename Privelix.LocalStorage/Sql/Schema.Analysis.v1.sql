CREATE TABLE analysis_settings(key TEXT PRIMARY KEY, value TEXT);
CREATE TABLE track_analysis(key TEXT PRIMARY KEY, track_id INTEGER, state TEXT NOT NULL, version INTEGER NOT NULL, similarity INTEGER NOT NULL, strength INTEGER NOT NULL DEFAULT 0, size INTEGER NOT NULL, ticks INTEGER NOT NULL, input_json TEXT NOT NULL, signature_json TEXT, error TEXT, rejected_version INTEGER NOT NULL DEFAULT 0, deleted INTEGER NOT NULL DEFAULT 0);
CREATE TABLE fingerprints(key TEXT PRIMARY KEY, fingerprint TEXT NOT NULL, frames BLOB NOT NULL, reliability BLOB NOT NULL, encoding INTEGER NOT NULL DEFAULT 1);
