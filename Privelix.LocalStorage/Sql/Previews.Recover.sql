UPDATE preview_work SET state = 'pending', owner = NULL, lease_until = NULL WHERE state = 'working';
