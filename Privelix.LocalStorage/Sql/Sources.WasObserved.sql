SELECT EXISTS(SELECT 1 FROM sources WHERE key = $key AND seen_scan IS NOT NULL);
