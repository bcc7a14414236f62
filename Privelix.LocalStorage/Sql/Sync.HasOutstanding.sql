SELECT EXISTS(SELECT 1 FROM sync_outbox WHERE delivered_ticks IS NULL);
