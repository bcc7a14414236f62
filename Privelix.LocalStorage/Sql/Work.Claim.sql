INSERT INTO scan_work(scan_id, track_id, state, owner, lease_until) VALUES($scan, $track, 'working', $owner, $until)
ON CONFLICT(scan_id, track_id) DO UPDATE SET state = 'working', owner = excluded.owner, lease_until = excluded.lease_until
WHERE scan_work.state <> 'working' OR scan_work.lease_until < $now;
