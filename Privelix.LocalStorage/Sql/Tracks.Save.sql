UPDATE tracks SET metadata = $json, tags = $tags, start = $start, duration = $duration, segment = $segment,
    details_json = $details, raw_tags_json = $raw, server_id = coalesce($central, server_id),
    deleted = 0, revision = revision + $changed
WHERE id = $id;
