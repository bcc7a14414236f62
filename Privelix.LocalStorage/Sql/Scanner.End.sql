UPDATE scan_runs SET state = $state, ended_ticks = $now WHERE id = $id;
