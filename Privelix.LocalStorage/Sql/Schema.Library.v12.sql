CREATE INDEX tracks_file ON tracks(file_id);
