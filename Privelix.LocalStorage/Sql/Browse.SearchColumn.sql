CAST({column} AS TEXT) LIKE $search ESCAPE '\'
