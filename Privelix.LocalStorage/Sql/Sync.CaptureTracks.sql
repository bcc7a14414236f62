SELECT metadata FROM tracks WHERE deleted = 0 AND metadata IS NOT NULL ORDER BY id;
