SELECT EXISTS(SELECT 1 FROM settings WHERE key = 'scan_resume_requested' AND value = '1');
