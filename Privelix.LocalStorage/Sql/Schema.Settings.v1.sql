CREATE TABLE settings(key TEXT PRIMARY KEY, value TEXT NOT NULL, is_protected INTEGER NOT NULL DEFAULT 0);
CREATE TABLE settings_meta(key TEXT PRIMARY KEY, value TEXT NOT NULL);
INSERT INTO settings_meta(key, value) VALUES('revision', '0'), ('epoch', lower(hex(randomblob(16))));
