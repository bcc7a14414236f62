CREATE TEMP VIEW IF NOT EXISTS track_analysis_state AS
SELECT t.id AS track_id, t.key, a.state, a.version, a.similarity, a.strength
FROM main.tracks t LEFT JOIN analysis.track_analysis a ON a.key = t.key AND a.deleted = 0
WHERE t.deleted = 0;
