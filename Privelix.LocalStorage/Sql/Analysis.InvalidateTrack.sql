UPDATE analysis.track_analysis SET state = 'stale'
WHERE key IN (SELECT key FROM tracks WHERE id = $id AND metadata IS NOT NULL AND (start IS NOT $start OR duration IS NOT $duration));
UPDATE tracks SET mix_revision = (SELECT max(mix_revision) + 1 FROM tracks) WHERE id = $id AND changes() > 0;
