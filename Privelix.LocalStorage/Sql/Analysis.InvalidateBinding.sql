UPDATE analysis.track_analysis SET track_id = NULL;
