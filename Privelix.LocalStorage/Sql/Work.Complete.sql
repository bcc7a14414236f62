UPDATE scan_work SET state = $state, error = $error, owner = NULL, lease_until = NULL
WHERE scan_id = $scan AND track_id = $track AND owner = $owner;
