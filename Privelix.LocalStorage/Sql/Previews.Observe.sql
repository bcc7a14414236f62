INSERT INTO preview_files(server_id, source_key, start, path, run) VALUES(@Id, @SourceKey, @Start, @Path, @Run)
ON CONFLICT(server_id) DO UPDATE SET
    source_key = coalesce(excluded.source_key, source_key),
    start = CASE WHEN excluded.source_key IS NULL THEN start ELSE excluded.start END,
    run = coalesce(excluded.run, run);
