#!/bin/bash
# Stops the service that hosting/start-service.sh started (OnStop runs).
HERE=$(cd "$(dirname "$0")" && pwd)
LOCK="$(dirname "$HERE")/.run/service/service.lock"
[ -f "$LOCK" ] && kill "$(cat "$LOCK")" 2>/dev/null
exit 0
