#!/bin/bash
# Starts the web host: fastcgi-mono-server4 serving both web apps (002, 004) and nginx on 127.0.0.1:8080
# with hosting/nginx.conf, and the customer's pages from site/ at /; run files (pids, logs, temp) go to .run/web/
# in the repo. Stop with stop-web.sh.
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
ROOT=$(dirname "$HERE")
RUN="$ROOT/.run/web"
mkdir -p "$RUN/temp" "$ROOT/site"

APPS="/VelroRenAgentInterface:$ROOT/002_FenvaLio/,/FenvaLio.VelroRen.WebServices:$ROOT/004_FenvaLioVelroRenWebServices/"
nohup fastcgi-mono-server4 --applications="$APPS" --socket=tcp:127.0.0.1:9026 \
	--logfile="$RUN/fastcgi.log" --loglevels=Standard >"$RUN/fastcgi.out" 2>&1 </dev/null &
echo $! >"$RUN/fastcgi.pid"

nginx -p "$ROOT/" -e "$RUN/error.log" -c "$HERE/nginx.conf"

# Wait until the web service answers (the first request compiles the app).
for i in $(seq 1 60); do
	if curl -sf -o /dev/null "http://127.0.0.1:8080/FenvaLio.VelroRen.WebServices/OperatorInterface.asmx?wsdl"; then
		echo "web host up on http://127.0.0.1:8080"
		exit 0
	fi
	sleep 1
done
echo "web host did not answer; see $RUN/" >&2
exit 1
