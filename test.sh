#!/usr/bin/env bash
# Builds every part in the solution's build, then runs all tests; ends with "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
dotnet build Privelix.sln -nologo -v q -clp:ErrorsOnly || exit 1
dotnet test Privelix.sln --no-build -nologo 2>&1 | tee /tmp/privelix-test.log
status=${PIPESTATUS[0]}
awk '/^(Passed|Failed)!/ { gsub(",", ""); for (i = 1; i <= NF; i++) { if ($i == "Failed:") f += $(i+1); if ($i == "Passed:") p += $(i+1) } }
     END { printf "%d passed, %d failed\n", p, f }' /tmp/privelix-test.log
exit $status
