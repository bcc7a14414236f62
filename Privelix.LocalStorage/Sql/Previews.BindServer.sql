UPDATE tracks SET server_id = @Id
WHERE deleted = 0 AND server_id IS NULL
  AND file_id = (SELECT s.id FROM preview_files p JOIN sources s ON s.key = p.source_key WHERE p.server_id = @Id)
  AND start = (SELECT start FROM preview_files WHERE server_id = @Id);
