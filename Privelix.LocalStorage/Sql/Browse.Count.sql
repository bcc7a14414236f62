SELECT count(*) FROM {table} WHERE {filter};
