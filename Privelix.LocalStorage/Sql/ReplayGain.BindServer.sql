UPDATE tracks SET server_id = @ServerId WHERE id = @Id;
