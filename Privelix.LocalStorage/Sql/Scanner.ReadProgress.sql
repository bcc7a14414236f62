SELECT phase, total, current FROM scan_runs WHERE state = 'running' AND phase IS NOT NULL ORDER BY id DESC LIMIT 1;
