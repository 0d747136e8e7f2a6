#!/bin/sh
# Stand-in of the VDA's enumtasks script: lists the processes of session N, those whose environment holds
# DISPLAY=:N, one a line: <pid> <session id> <user> <memory KB> <cpu %> <name>. Usage: enumtasks.sh N
for environ in /proc/[0-9]*/environ; do
    grep -Eqzx "DISPLAY=:$1(\.[0-9]+)?" "$environ" 2>/dev/null || continue
    pid=${environ#/proc/}
    pid=${pid%/environ}
    ps -o user=,rss=,pcpu=,comm= -p "$pid" | while read -r user memory cpu name; do
        echo "$pid $1 $user $memory $cpu $name"
    done
done
