#!/bin/bash
# Builds the whole solution and runs the tests under Mono.
set -e
cd "$(dirname "$0")"
dotnet build FenvaLio.sln -nologo -v q
RUNNER=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48)/xunit.console.exe
set +e
mono "$RUNNER" tests/FenvaLio.Tests/bin/Debug/FenvaLio.Tests.dll -noshadow -parallel none | tee /tmp/xunit.out
rc=${PIPESTATUS[0]}
# The closing line in the plain form: "N passed, N failed"
awk '/Total: [0-9]+/ { gsub(/,/, ""); for (i = 1; i <= NF; i++) { if ($i == "Total:") t = $(i+1); if ($i == "Failed:") f = $(i+1); if ($i == "Errors:") e = $(i+1) } }
     END { printf "%d passed, %d failed\n", t - f - e, f + e }' /tmp/xunit.out
exit $rc
