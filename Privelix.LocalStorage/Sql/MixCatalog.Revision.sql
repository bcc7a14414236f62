SELECT coalesce(max(mix_revision), 0) FROM main.tracks;
