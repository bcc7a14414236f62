SELECT key FROM sources WHERE seen_scan IS NOT NULL ORDER BY key;
