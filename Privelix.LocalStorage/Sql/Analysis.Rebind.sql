UPDATE analysis.track_analysis SET track_id = $id WHERE key = $key;
