INSERT INTO replaygain(track_id, size, ticks, start, duration, album_key, album_gain, track_gain, album_from_tags, track_from_tags, needs_sync)
VALUES(@Id, @Size, @Ticks, @Start, @Duration, @AlbumKey, @AlbumGain, @TrackGain, @AlbumFromTags, @TrackFromTags, 1)
ON CONFLICT(track_id) DO UPDATE SET size = excluded.size, ticks = excluded.ticks, start = excluded.start,
    duration = excluded.duration, album_key = excluded.album_key, album_gain = excluded.album_gain,
    track_gain = excluded.track_gain, album_from_tags = excluded.album_from_tags,
    track_from_tags = excluded.track_from_tags, needs_sync = 1;
