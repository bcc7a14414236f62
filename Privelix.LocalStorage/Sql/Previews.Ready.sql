UPDATE preview_files SET state = 'ready', path = @RelativePath, size = @Size, generated = @Generated, error = NULL
WHERE server_id = @Id;
