#!/bin/bash
# Stops the SQL Server stand-in that hosting/start-sql.sh started.
HERE=$(cd "$(dirname "$0")" && pwd)
PID="$(dirname "$HERE")/.run/sql/sql.pid"
[ -f "$PID" ] && kill "$(cat "$PID")" 2>/dev/null && rm -f "$PID"
exit 0
