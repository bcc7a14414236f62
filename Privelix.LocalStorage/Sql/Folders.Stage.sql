CREATE TEMP TABLE IF NOT EXISTS folder_purge_tracks(id INTEGER PRIMARY KEY);
DELETE FROM folder_purge_tracks;
INSERT INTO folder_purge_tracks(id) SELECT id FROM tracks WHERE deleted = 0 AND file_id IN (SELECT value FROM json_each($files));
