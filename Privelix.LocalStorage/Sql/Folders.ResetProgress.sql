UPDATE scan_runs SET phase = NULL, total = NULL, current = NULL WHERE state <> 'running';
