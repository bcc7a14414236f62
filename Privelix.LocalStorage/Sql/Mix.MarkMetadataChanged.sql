UPDATE tracks SET mix_revision = (SELECT max(mix_revision) + 1 FROM tracks) WHERE id = $id;
