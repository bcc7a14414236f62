SELECT json_extract(a.value, '$.Path')
FROM tracks t, json_each(t.details_json, '$.Artwork') a
WHERE t.deleted = 0 AND json_extract(t.metadata, '$.AlbumID') = @AlbumHash;
