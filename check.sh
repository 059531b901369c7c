#!/bin/bash
# Builds the whole solution and runs the tests under Mono. The tests host the service themselves
# (behind the licence check); this starts what they talk to: the SQL Server stand-in, the SMTP
# server and the web host, and stops them at the end; the tests run on a virtual display (xvfb-run),
# where the survey editor's test opens its window.
set -e
cd "$(dirname "$0")"
dotnet build FenvaLio.sln -nologo -v q
trap 'hosting/stop-web.sh; hosting/stop-smtp.sh; hosting/stop-sql.sh' EXIT
hosting/start-sql.sh
hosting/start-smtp.sh
hosting/start-web.sh
set +e
xvfb-run -a mono tests/FenvaLio.Tests/bin/Debug/xunit.console.exe tests/FenvaLio.Tests/bin/Debug/FenvaLio.Tests.dll \
	-noappdomain -parallel none | tee .run/xunit.out
rc=${PIPESTATUS[0]}
# The closing line in the plain form: "N passed, N failed"
awk '/Total: [0-9]+/ { gsub(/,/, ""); for (i = 1; i <= NF; i++) { if ($i == "Total:") t = $(i+1); if ($i == "Failed:") f = $(i+1); if ($i == "Errors:") e = $(i+1) } }
     END { printf "%d passed, %d failed\n", t - f - e, f + e }' .run/xunit.out
exit $rc
