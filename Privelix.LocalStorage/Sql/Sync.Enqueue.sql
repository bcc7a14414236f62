INSERT INTO sync_outbox(op, kind, track_id) VALUES($op, $kind, $id);
