INSERT INTO settings(key, value) VALUES('scan_requested', '0'), ('scan_resume_requested', '0')
ON CONFLICT(key) DO UPDATE SET value = excluded.value;
