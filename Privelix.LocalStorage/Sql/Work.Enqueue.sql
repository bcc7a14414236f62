INSERT INTO scan_work(scan_id, track_id, key, state) VALUES($scan, $track, $key, 'pending')
ON CONFLICT(scan_id, track_id) DO NOTHING;
