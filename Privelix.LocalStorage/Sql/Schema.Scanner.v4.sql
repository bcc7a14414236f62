CREATE INDEX scan_errors_scan ON scan_errors(scan_id);
