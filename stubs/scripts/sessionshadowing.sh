#!/bin/sh
# Stand-in of the VDA's session shadowing script; session N is the X display :N.
#   --popupquery N <request type>   asks the session's user in a message box: exit code 2 for Allow, 3 for
#                                   Reject, anything else when the user could not be asked
#   --startserver N <port> <password> <password file> <use SSL>
#                                   stores the password in the password file, starts a VNC server on :N at
#                                   that port, and prints VNCPID:<pid> once the port listens
#   --killserver <pid>              ends that VNC server
case "$1" in
--popupquery)
    message="Allow a shadowing request for your session?"
    [ "$3" = 2 ] && message="Your session is being shadowed. Allow a new shadowing request for your session?"
    DISPLAY=":$2" exec xmessage -title "Session shadowing" -buttons Allow:2,Reject:3 "$message"
    ;;
--startserver)
    mkdir -p "$(dirname "$5")" && x11vnc -storepasswd "$4" "$5" >/dev/null 2>&1 || exit 1
    ssl=
    [ "$6" = True ] && ssl="-ssl TMP"
    x11vnc -display ":$2" -rfbport "$3" -rfbauth "$5" -forever -shared $ssl </dev/null >/dev/null 2>&1 &
    pid=$!
    port=$(printf '%04X' "$3")
    for _ in $(seq 100); do
        if grep -q ":$port [0-9A-F:]* 0A " /proc/net/tcp /proc/net/tcp6 2>/dev/null; then
            echo "VNCPID:$pid"
            exit 0
        fi
        kill -0 "$pid" 2>/dev/null || exit 1
        sleep 0.1
    done
    kill "$pid"
    exit 1
    ;;
--killserver)
    kill "$2" || exit 1
    # Done once it is gone, or a zombie that nobody has reaped yet.
    for _ in $(seq 50); do
        case "$(ps -o stat= -p "$2")" in ""|Z*) exit 0 ;; esac
        sleep 0.1
    done
    exit 1
    ;;
esac
exit 1
