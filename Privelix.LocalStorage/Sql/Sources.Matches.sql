SELECT count(*) FROM sources WHERE key = $key AND size = $size AND modified_ticks = $ticks;
