SELECT server_id FROM preview_files WHERE run IS NOT @Run ORDER BY server_id;
