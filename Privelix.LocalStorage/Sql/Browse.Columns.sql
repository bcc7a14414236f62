PRAGMA table_info({table});
