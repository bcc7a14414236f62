UPDATE analysis.track_analysis SET track_id = (SELECT t.id FROM main.tracks t WHERE t.key = track_analysis.key);
UPDATE tracks SET mix_revision = (SELECT max(mix_revision) + 1 FROM tracks);
