INSERT INTO scan_runs(mode, state, started_ticks, pid, process_started_ticks) VALUES($mode, 'running', $now, $pid, $started);
