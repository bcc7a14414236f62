SELECT count(*) FROM tracks WHERE deleted = 0 AND metadata IS NOT NULL;
