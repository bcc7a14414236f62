UPDATE scan_runs SET state = 'interrupted', ended_ticks = $now WHERE state = 'running';
