INSERT INTO analysis.track_analysis(key, track_id, state, version, similarity, strength, size, ticks, input_json, signature_json, error, rejected_version, deleted)
VALUES($key, $id, $state, $version, $similarity, $strength, $size, $ticks, $input, $signature, $error, $rejected, 0)
ON CONFLICT(key) DO UPDATE SET track_id = excluded.track_id, state = excluded.state, version = excluded.version,
    similarity = excluded.similarity, strength = excluded.strength, size = excluded.size, ticks = excluded.ticks,
    input_json = excluded.input_json, signature_json = excluded.signature_json, error = excluded.error,
    rejected_version = excluded.rejected_version, deleted = 0;
UPDATE tracks SET mix_revision = (SELECT max(mix_revision) + 1 FROM tracks) WHERE id = $id;
