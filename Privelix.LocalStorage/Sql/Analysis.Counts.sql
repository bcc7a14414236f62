SELECT count(*),
    count(CASE WHEN state = 'ready' AND version = $version AND similarity = $similarity THEN 1 END),
    count(CASE WHEN state = 'failed' THEN 1 END),
    count(CASE WHEN state = 'rejected' THEN 1 END)
FROM temp.track_analysis_state;
