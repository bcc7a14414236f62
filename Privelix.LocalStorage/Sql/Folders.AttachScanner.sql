ATTACH DATABASE $path AS folder_scanner;
