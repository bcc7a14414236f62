-- Analysis lives in analysis.db (attached as "analysis"), bound to this catalog by its identity.
INSERT INTO settings(key, value) VALUES('catalog_identity', lower(hex(randomblob(16))));
