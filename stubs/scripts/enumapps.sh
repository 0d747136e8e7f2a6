#!/bin/sh
# Stand-in of the VDA's enumapps script: lists the visible, named top-level windows of session N (the X
# display :N), one a line: <pid> <window id> <title>; pid 0 for a window that does not name its process.
export DISPLAY=":$1"
for window in $(xdotool search --onlyvisible --name .); do
    echo "$(xdotool getwindowpid "$window" 2>/dev/null || echo 0) $window $(xdotool getwindowname "$window")"
done
