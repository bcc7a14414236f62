DELETE FROM sync_outbox WHERE rowid IN (SELECT rowid FROM sync_outbox WHERE delivered_ticks < $cutoff LIMIT $limit);
