DELETE FROM preview_files WHERE server_id = @Id;
