SELECT count(*) FROM tracks WHERE id = $id AND (metadata IS NOT $json OR deleted <> 0);
