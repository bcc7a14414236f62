SELECT {columns} FROM {table} WHERE {filter} LIMIT $limit OFFSET $offset;
