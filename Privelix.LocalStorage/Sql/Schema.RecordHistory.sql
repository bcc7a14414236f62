INSERT OR IGNORE INTO schema_history(version, name, applied_ticks) VALUES($version, $name, $ticks);
