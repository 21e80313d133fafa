#!/bin/bash
# Stops the CUPS scheduler start.sh started for <folder>.
FOLDER=${1:?usage: stop.sh <folder>}
[ -f "$FOLDER/cupsd.pid" ] || exit 0
PID=$(cat "$FOLDER/cupsd.pid")
kill "$PID" 2>/dev/null || exit 0
for i in $(seq 1 50); do
	kill -0 "$PID" 2>/dev/null || exit 0
	sleep 0.1
done
kill -9 "$PID" 2>/dev/null || true
