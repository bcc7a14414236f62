SELECT t.metadata FROM tracks t
WHERE t.deleted = 0 AND t.metadata IS NOT NULL
  AND EXISTS(SELECT 1 FROM sync_outbox o WHERE o.track_id = t.id AND o.kind = 'upsert' AND o.delivered_ticks IS NULL)
ORDER BY t.id;
