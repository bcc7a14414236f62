SELECT EXISTS(SELECT 1 FROM sync_outbox WHERE kind = 'delete' AND delivered_ticks IS NULL);
