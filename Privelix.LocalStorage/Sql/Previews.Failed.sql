UPDATE preview_files SET state = 'failed', error = @Error WHERE server_id = @Id;
