UPDATE scan_runs SET phase = $phase, total = $total, current = $current WHERE id = $id;
