DELETE FROM preview_work;
DELETE FROM preview_files;
DELETE FROM replaygain;
DELETE FROM sync_outbox;
DELETE FROM tracks;
DELETE FROM sources;
UPDATE settings SET value = lower(hex(randomblob(16))) WHERE key = 'catalog_identity';
