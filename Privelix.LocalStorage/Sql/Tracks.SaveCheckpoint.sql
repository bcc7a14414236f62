UPDATE tracks SET index_state = $state WHERE id = $id;
