DELETE FROM analysis.analysis_settings WHERE key = 'analysis_full_sync_pending';
