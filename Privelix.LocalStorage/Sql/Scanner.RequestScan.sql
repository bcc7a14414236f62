INSERT INTO settings(key, value) VALUES('scan_requested', '1'), ('scan_resume_requested', '0')
ON CONFLICT(key) DO UPDATE SET value = excluded.value;
