SELECT server_id AS ServerId, path AS RelativePath FROM preview_files
WHERE state = 'ready' AND server_id > @After ORDER BY server_id LIMIT 500;
