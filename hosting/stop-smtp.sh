#!/bin/bash
# Stops the SMTP server that hosting/start-smtp.sh started (by its pid file).
HERE=$(cd "$(dirname "$0")" && pwd)
ROOT=$(dirname "$HERE")
RUN="$ROOT/.run/smtp"

if [ -f "$RUN/smtp.pid" ]; then
	kill "$(cat "$RUN/smtp.pid")" 2>/dev/null
	rm -f "$RUN/smtp.pid"
fi
exit 0
