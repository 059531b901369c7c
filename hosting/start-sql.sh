#!/bin/bash
# Starts the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1:1433 (its setting "port" in
# SqlServerStandIn.exe.config); its data is in memory, loaded from seed.xml at each start.
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
ROOT=$(dirname "$HERE")
RUN="$ROOT/.run/sql"
mkdir -p "$RUN"
nohup mono "$ROOT/stubs/SqlServer/bin/Debug/SqlServerStandIn.exe" >"$RUN/sql.log" 2>&1 </dev/null &
echo $! >"$RUN/sql.pid"
for i in $(seq 1 30); do
	grep -q "listening" "$RUN/sql.log" && { cat "$RUN/sql.log"; exit 0; }
	sleep 0.5
done
echo "SQL Server stand-in did not start; see $RUN/sql.log" >&2
exit 1
