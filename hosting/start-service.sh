#!/bin/bash
# Starts the VelroRen service (003) under mono-service, as root (the remoting port 26 is below 1024).
# Its event log entries go to .run/eventlog/ (Mono's local event log); stop it with stop-service.sh.
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
ROOT=$(dirname "$HERE")
RUN="$ROOT/.run/service"
mkdir -p "$RUN" "$ROOT/.run/eventlog"
export MONO_EVENTLOG_TYPE="local:$ROOT/.run/eventlog"
mono-service -l:"$RUN/service.lock" -d:"$ROOT/003_FenvaLioVelroRenWinService/bin/Debug" \
	-n:VelroRen FenvaLio.VelroRen.WinService.exe
# Wait until the remoting port listens (the service loads sites and queues first).
for i in $(seq 1 60); do
	if (exec 3<>/dev/tcp/127.0.0.1/26) 2>/dev/null; then
		echo "service up on tcp://localhost:26"
		exit 0
	fi
	sleep 1
done
echo "service did not start; see $ROOT/.run/eventlog/" >&2
exit 1
