UPDATE scan_work SET lease_until = $until WHERE scan_id = $scan AND track_id = $track AND owner = $owner AND state = 'working';
