INSERT INTO scan_errors(scan_id, path, message, category, created_ticks) VALUES($scan, $path, $message, $category, $now);
