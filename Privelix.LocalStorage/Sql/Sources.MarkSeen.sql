UPDATE sources SET seen_scan = $scan WHERE key = $key;
