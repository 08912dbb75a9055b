/* Windows API stand-in: written with the issue "Windows API stand-in". */
