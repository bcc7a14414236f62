CREATE INDEX sync_outbox_track ON sync_outbox(track_id);
