INSERT INTO preview_work(track_id)
SELECT t.id FROM tracks t
WHERE t.id IN @Ids AND t.deleted = 0
  AND NOT EXISTS(SELECT 1 FROM preview_files p WHERE p.server_id = t.server_id AND p.state = 'ready')
ON CONFLICT(track_id) DO NOTHING;
