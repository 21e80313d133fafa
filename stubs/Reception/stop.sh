#!/bin/bash
# Stand-in for the hotel reception system's (His Unikum) SQL server: stops the PostgreSQL instance start.sh started.
#   usage: stop.sh <folder>
FOLDER=${1:?usage: stop.sh <folder>}
BIN=$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -1)
if [ "$(id -u)" = "0" ]; then AS="runuser -u postgres --"; else AS=""; fi
$AS "$BIN/pg_ctl" -D "$FOLDER/data" -m fast -w stop
