UPDATE tracks SET deleted = 1, revision = revision + 1,
    mix_revision = (SELECT max(mix_revision) + 1 FROM tracks)
WHERE id = $id;
