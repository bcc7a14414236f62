UPDATE preview_files SET state = 'missing', size = NULL, generated = NULL WHERE server_id = @Id;
