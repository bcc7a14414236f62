SELECT value FROM analysis.analysis_settings WHERE key = $key;
