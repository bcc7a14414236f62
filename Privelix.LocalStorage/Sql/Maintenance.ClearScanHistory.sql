DELETE FROM scan_errors;
DELETE FROM scan_work;
DELETE FROM scan_runs WHERE state <> 'running';
