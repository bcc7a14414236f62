UPDATE replaygain SET needs_sync = 0 WHERE track_id = @Id AND album_gain = @AlbumGain AND track_gain = @TrackGain;
