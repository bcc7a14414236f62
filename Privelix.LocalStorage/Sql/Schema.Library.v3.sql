ALTER TABLE tracks ADD COLUMN index_state TEXT;
