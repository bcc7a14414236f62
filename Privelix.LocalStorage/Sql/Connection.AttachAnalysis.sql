ATTACH DATABASE $path AS analysis;
