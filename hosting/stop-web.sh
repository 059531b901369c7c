#!/bin/bash
# Stops what hosting/start-web.sh started: nginx and fastcgi-mono-server4, by the pids in .run/web/.
HERE=$(cd "$(dirname "$0")" && pwd)
ROOT=$(dirname "$HERE")
RUN="$ROOT/.run/web"

for f in nginx.pid fastcgi.pid; do
	[ -f "$RUN/$f" ] || continue
	pid=$(cat "$RUN/$f")
	kill -TERM "$pid" 2>/dev/null
	for i in $(seq 1 20); do
		kill -0 "$pid" 2>/dev/null || break
		sleep 0.5
	done
	rm -f "$RUN/$f"
done
exit 0
