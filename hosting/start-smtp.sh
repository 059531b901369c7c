#!/bin/bash
# Starts a local SMTP server on 127.0.0.1:25 (Python 3.11's smtpd module, Debian's python3) for the
# service's leave-a-message mails; each mail received is written to .run/mail/ in the repo (or to
# $VELROREN_MAIL_DIR) as <time>-<n>.eml. Stop with stop-smtp.sh.
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
ROOT=$(dirname "$HERE")
RUN="$ROOT/.run/smtp"
MAIL="${VELROREN_MAIL_DIR:-$ROOT/.run/mail}"
mkdir -p "$RUN" "$MAIL"

nohup /usr/bin/python3 -W ignore::DeprecationWarning - "$MAIL" >"$RUN/smtp.log" 2>&1 <<'PY' &
import asyncore, os, smtpd, sys, time

folder = sys.argv[1]
count = [0]

class FolderServer(smtpd.SMTPServer):
    def process_message(self, peer, mailfrom, rcpttos, data, **kwargs):
        count[0] += 1
        name = os.path.join(folder, "%d-%d.eml" % (int(time.time() * 1000), count[0]))
        with open(name + ".part", "wb") as f:
            f.write(("X-Envelope-From: %s\r\nX-Envelope-To: %s\r\n" % (mailfrom, ", ".join(rcpttos))).encode())
            f.write(data)
        os.rename(name + ".part", name)
        print("mail from %s to %s -> %s" % (mailfrom, rcpttos, name), flush=True)

FolderServer(("127.0.0.1", 25), None)
print("smtp server on 127.0.0.1:25 writing to " + folder, flush=True)
asyncore.loop()
PY
echo $! >"$RUN/smtp.pid"

for i in $(seq 1 20); do
	if (exec 3<>/dev/tcp/127.0.0.1/25) 2>/dev/null; then
		echo "smtp server up on 127.0.0.1:25, mails in $MAIL"
		exit 0
	fi
	sleep 0.5
done
echo "smtp server did not start; see $RUN/smtp.log" >&2
exit 1
