SELECT count(*) AS Total,
    coalesce((SELECT CAST(value AS INTEGER) FROM settings WHERE key = 'excluded_song_count'), 0) AS Excluded
FROM tracks WHERE deleted = 0 AND metadata IS NOT NULL;
