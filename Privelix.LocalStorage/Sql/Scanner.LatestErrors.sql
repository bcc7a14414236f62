SELECT path AS Path, message AS Message, category AS Category FROM scan_errors ORDER BY id DESC LIMIT 500;
