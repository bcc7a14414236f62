SELECT album_gain AS AlbumGainDb, track_gain AS TrackGainDb, album_from_tags AS AlbumFromTags,
    track_from_tags AS TrackFromTags, needs_sync AS NeedsServerSync
FROM replaygain
WHERE track_id = @Id AND size = @Size AND ticks = @Ticks AND start = @Start AND duration = @Duration AND album_key = @AlbumKey;
