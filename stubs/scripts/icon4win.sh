#!/bin/sh
# Stand-in of the VDA's icon4win script: writes an image of a window on session N's X display (:N), scaled to
# icon size, to a new temporary PNG file and prints the file's path. Usage: icon4win.sh N <window id>
xwininfo -display ":$1" -id "$2" >/dev/null 2>&1 || exit 1
file=$(mktemp --suffix=.png) || exit 1
if import -display ":$1" -window "$2" -thumbnail 32x32 "$file"; then
    echo "$file"
else
    rm -f "$file"
    exit 1
fi
