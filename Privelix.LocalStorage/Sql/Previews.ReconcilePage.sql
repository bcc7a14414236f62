SELECT id FROM tracks WHERE id > @After AND deleted = 0 AND metadata IS NOT NULL ORDER BY id LIMIT 500;
