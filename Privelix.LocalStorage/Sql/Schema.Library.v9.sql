ALTER TABLE tracks ADD COLUMN details_json TEXT;
ALTER TABLE tracks ADD COLUMN raw_tags_json TEXT;
