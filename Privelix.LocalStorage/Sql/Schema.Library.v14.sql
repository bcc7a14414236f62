CREATE INDEX tracks_server ON tracks(server_id);
