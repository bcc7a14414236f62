SELECT metadata AS Metadata, server_id AS ServerId FROM tracks WHERE id = @Id AND deleted = 0 AND metadata IS NOT NULL;
