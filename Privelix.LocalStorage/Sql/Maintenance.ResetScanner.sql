UPDATE scan_runs SET state = 'interrupted' WHERE state = 'running';
DELETE FROM scan_work;
DELETE FROM settings WHERE key = 'metadata_scan_complete';
