#!/bin/sh
# Stand-in of the VDA's endApplication script: closes the application of a window on session N's X display
# (:N) by ending its connection to the display. Usage: endApplication.sh N <window id>
DISPLAY=":$1" exec xdotool windowkill "$2"
