UPDATE analysis.track_analysis SET deleted = 1 WHERE key = $key;
